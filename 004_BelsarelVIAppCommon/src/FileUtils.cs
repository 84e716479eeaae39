using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common
{
    public static class FileUtils
    {
        /// <summary>
        /// Replaces every invalid file or path character and every whitespace character with '_',
        /// e.g. "a b/c" becomes "a_b_c". Null or empty input is returned unchanged.
        /// </summary>
        public static string ToValidFileName(string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            // 유효하지 않은 문자들을 찾아 "_"로 치환합니다.
            string result = source;
            char[] invalidChars = Path.GetInvalidFileNameChars()
                .Concat(Path.GetInvalidPathChars())
                .ToArray();

            // Control
            foreach (char invalidChar in invalidChars)
                result = result.Replace(invalidChar, '_');

            // Extended
            char[] whiteSpaces = result.ToCharArray();

            int index = 0;
            // Whitespace here covers more than the space character, for example non-breaking
            // spaces.
            while (index < whiteSpaces.Length)
            {
                char whiteSpace = whiteSpaces[index];

                if (char.IsWhiteSpace(whiteSpace))
                    result = result.Replace(whiteSpace, '_');

                index++;
            }

            return result;
        }

        /// <summary>
        /// Returns true exactly when ToValidFileName would change the string. Null or empty input
        /// gives false.
        /// </summary>
        public static bool ContainsInvalidFileNameChars(string source)
        {
            if (string.IsNullOrEmpty(source))
                return false;

            char[] invalidChars = Path.GetInvalidFileNameChars()
                .Concat(Path.GetInvalidPathChars())
                .ToArray();

            // Control
            for (int index = 0; index < invalidChars.Length; index++)
            {
                char invalidChar = invalidChars[index];

                if (source.Contains(invalidChar))
                    return true;
            }

            // Extended
            char[] whiteSpaces = source.ToCharArray();

            for (int index = 0; index < whiteSpaces.Length; index++) 
            {
                char whiteSpace = whiteSpaces[index];

                if (char.IsWhiteSpace(whiteSpace))
                    return true;
            }

            return false;
        }      

        /// <summary>
        /// 주어진 경로의 디렉토리를 복사합니다.
        /// </summary>
        /// <param name="sourceDirPath"> 복사할 디렉토리 경로 </param>
        /// <param name="destDirPath"> 파일을 복사할 경로</param>
        /// <param name="copySubDirs"> 하위 디렉토리를 포함시킬지 여부</param>
        public static void CopyDirectory(string sourceDirPath, string destDirPath, bool copySubDirs = true)
        {
            // 원본 디렉토리의 정보
            DirectoryInfo sourceDir = new DirectoryInfo(sourceDirPath);
            // A missing source is logged and skipped, not thrown.
            if (!sourceDir.Exists)
            {
                LogManager.Logger.Error("Invalid directory name : " + sourceDirPath);
                return;
            }

            // Subdirectories are listed before the destination is created, so a destination newly
            // created inside the source is not copied into itself at this level.
            DirectoryInfo[] dirs = sourceDir.GetDirectories();

            // 새 디렉토리가 생성
            if (!Directory.Exists(destDirPath))
                Directory.CreateDirectory(destDirPath);

            // 원본 디렉토리 파일을 새 디렉토리로 복사합니다.
            FileInfo[] files = sourceDir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirPath, file.Name);
                // Overwrite is off, so an existing file of the same name throws IOException and
                // stops the copy partway.
                file.CopyTo(tempPath, false);
            }

            // 하위 디렉토리를 포함시킨 경우
            if (copySubDirs)
            {
                // 하위 디렉토리에 있는 파일 복사를 위해 재귀 호출합니다.
                foreach (DirectoryInfo dir in dirs)
                {
                    string tempPath = Path.Combine(destDirPath, dir.Name);
                    CopyDirectory(dir.FullName, tempPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// 파일 경로를 받아서 아직 존재하지 않는 새로운 파일 이름을 반환합니다.
        /// 반환되는 파일명 형식은 아래와 같으며 "N"의 값은 기존의 "N-1" 값을 기반으로 1씩 증가합니다.
        /// Example) "Test.txt" -> "Test(N).txt"
        /// </summary>
        /// <param name="filePath"> 파일 경로 </param>
        /// <returns> 존재하지 않는 파일명 </returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static string GetNumberedFileName(string filePath)
        {
            // Returns only the file name, not the full path, or null once numbering reaches
            // int.MaxValue.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // 파일명, 파일의 디렉터리 경로, 확장자를 분리합니다.
            string directory = Path.GetDirectoryName(filePath);
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);

            // 파일명에 포함된 번호를 찾습니다.
            // Example) "Test(3)" -> 3
            Regex regex = new Regex(@"^(?<Prefix>.+)\((?<Number>\d+)\)$");
            string newFileName = name;
            // Without a trailing "(N)", numbering starts at 1: "Test.txt" gives "Test(1).txt" if
            // that name is free.
            int nextNumber = 1;

            // 번호를 찾았을 경우,
            Match match = regex.Match(name);
            if (match.Success)
            {
                newFileName = match.Groups["Prefix"].Value;
                // With "Test(3).txt" the search starts at "Test(4).txt" and counts up past taken
                // names. A number too large for int makes int.Parse throw OverflowException.
                nextNumber = int.Parse(match.Groups["Number"].Value, CultureInfo.CurrentCulture);

                if (nextNumber >= int.MaxValue)
                    return null;

                nextNumber += 1;
            }

            // 빈 값이 나올때까지 파일명 생성을 반복합니다.
            while (nextNumber < int.MaxValue)
            {
                string targetFileName = $"{newFileName}({nextNumber}){extension}";

                // Each candidate is checked in the source file's directory. An empty directory
                // means the current working directory.
                if (!File.Exists(Path.Combine(directory, targetFileName)))
                    return targetFileName;

                nextNumber += 1;
            }

            return null;
        }

    }
}
