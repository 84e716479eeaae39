/*
 * Serializes to JSON by writing a randomly named file in the target's folder, then copying it over
 * the target and deleting it. On any failure the temporary file is removed and the exception
 * rethrown; a failure during serialization leaves the target as it was.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common
{
    public static class AtomicJsonSerializer
    {
        public static void Serialize<T>(T target, string filePath, IEnumerable<Type> knownTypes = null)
        {
            string tempFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetRandomFileName());

            try
            {
                Core.Serialization.JsonSerializer.Serialize(target, tempFilePath, knownTypes);

                File.Copy(tempFilePath, filePath, true);
                File.Delete(tempFilePath);
            }
            catch (Exception)
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
                throw;
            }
        }
    }
}
