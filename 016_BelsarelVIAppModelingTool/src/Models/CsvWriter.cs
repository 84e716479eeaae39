/*
 * Writes rows of values as comma-separated lines to a file. Each value is quoted when needed.
 * Opening the file is retried for up to three seconds, for when it is briefly held by another
 * process. The file is created or truncated on open and can be read by others while it is being
 * written. Disposing closes the underlying writer. Later calls then find the writer null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class CsvWriter : IDisposable
    {
        private const int timeoutMilliseconds = 3000;

        private StreamWriter sWriter;
        private bool disposedValue;

        public CsvWriter(string path)
            : this(path, Encoding.Default)
        {
        }

        /// <summary>
        /// Opening is retried every 100 ms while less than timeoutMilliseconds (3000 ms) has passed
        /// since the first attempt. After that, the last exception is logged and rethrown.
        /// FileMode.Create truncates an existing file, and FileShare.Read lets other processes read
        /// it meanwhile.
        /// </summary>
        public CsvWriter(string path, Encoding encoding)
        {
            DateTime dt = DateTime.Now;
            while (true)
            {
                try
                {
                    FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    sWriter = new StreamWriter(fs, encoding);
                    break;
                }
                catch (Exception ex)
                {
                    if ((DateTime.Now - dt).TotalMilliseconds < timeoutMilliseconds)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        LogManager.Logger.Error("CSVファイルの書き込みに失敗しました", ex);
                        throw;
                    }
                }
            }
        }

        public Encoding Encoding => sWriter.Encoding;

        public string NewLine
        {
            get => sWriter.NewLine;

            set => sWriter.NewLine = value;
        }

        public void Close()
        {
            if (sWriter == null)
            {
                return;
            }

            sWriter.Close();
        }

        public void Flush()
        {
            sWriter.Flush();
        }

        public Task FlushAsync()
        {
            return sWriter.FlushAsync();
        }

        /// <summary>
        /// Writes each inner list as one line in list order. A null inner list throws from WriteRow
        /// after earlier rows have already been written.
        /// </summary>
        public void Write<T>(List<List<T>> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            foreach (var r in data)
            {
                WriteRow(r);
            }
        }

        /// <summary>
        /// Each item's ToString result is used, so a null item throws NullReferenceException. An
        /// empty row writes an empty line, since no trailing comma is there to remove.
        /// </summary>
        public void WriteRow<T>(List<T> row)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            StringBuilder builder = new StringBuilder();
            foreach (T item in row)
            {
                string str = item.ToString();
                // A value containing NewLine, a comma or a quote is wrapped in quotes, and its
                // quotes are doubled. Example: a,"b is written as "a,""b".
                if (str.Contains(NewLine, System.StringComparison.Ordinal) || str.Contains(",", System.StringComparison.Ordinal) || str.Contains("\"", System.StringComparison.Ordinal))
                {
                    str = str.Replace("\"", "\"\"", System.StringComparison.Ordinal);
                    builder.Append("\"");
                    builder.Append(str);
                    builder.Append("\"");
                }
                else
                {
                    builder.Append(str);
                }

                builder.Append(",");
            }

            // Removes the comma appended after the last value. Example: values 1, 2 build "1,2,"
            // and are written as "1,2".
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }

            sWriter.WriteLine(builder.ToString());
        }

        /// <summary>
        /// Only an explicit Dispose closes the writer. The finalizer path (disposing false) leaves
        /// the managed writer alone and just marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    sWriter?.Close();
                    sWriter?.Dispose();
                    sWriter = null;
                }

                disposedValue = true;
            }
        }

        ~CsvWriter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
