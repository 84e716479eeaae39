using System;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;

using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 아래의 설정 구조에 대한 기본 정보가 포함된 설정 클래스입니다.
    /// ex) .config/{MyRuntimeName}.json
    /// </summary>                                      
    [DataContract]
    public class BaseAppConfig<T> 
        where T : BaseAppConfig<T>, new()
    {
        /// <summary>
        /// File name of the entry assembly without its extension, e.g. "Inspector" for
        /// Inspector.exe. It is the default config file name.
        /// </summary>
        public static string RuntimeName
            => Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        public static string ConfigDirectoryName
            => ".config";
        public static string ConfigFileExtension
            => ".json";

        public string FilePath { get; set; }
        public DateTime UpdateTime { get; private set; }
        
        /// <summary>
        /// 경로에 설정파일을 찾아서 불러오거나 설정파일이 존재하지 않는다면 자동으로 생성합니다.
        /// </summary>
        /// <param name="baseDirectoryPath">설정 파일이 저장된 디렉터리 또는 설정 파일을 생성할 디렉터리 경로를 입력합니다. <seealso cref="ConfigDirectoryName"/></param>
        /// <param name="selectConfigFileName">설정으로 사용할 파일의 이름을 선택합니다. 값이 null 일 경우, <see cref="RuntimeName"/>의 이름을 따서 파일이 자동 생성됩니다.</param>
        public static T Load(string baseDirectoryPath = null, string selectConfigFileName = null)
        {
            string configDirPath;

            // Without a base directory the path stays relative, so ".config" is resolved against
            // the current working directory.
            if (string.IsNullOrEmpty(baseDirectoryPath))
                configDirPath = ConfigDirectoryName;
            else
                configDirPath = Path.Combine(baseDirectoryPath, ConfigDirectoryName);

            if (!Directory.Exists(configDirPath))
                Directory.CreateDirectory(configDirPath);

            string connfigFileName;

            // A selected name is used exactly as given. The ".json" extension is added only to the
            // default name.
            if (string.IsNullOrEmpty(selectConfigFileName))
                connfigFileName = RuntimeName + ConfigFileExtension;
            else
                connfigFileName = selectConfigFileName;

            string configFilePath = Path.Combine(configDirPath, connfigFileName);

            T config;

            if (File.Exists(configFilePath))
            {
                config = JsonSerializer.Deserialize<T>(configFilePath);
                config.UpdateTime = File.GetLastWriteTime(configFilePath);
            }
            else
            {
                // A missing file is not written here. It appears on disk only after Save.
                config = new T();
                config.UpdateTime = DateTime.Now;
            }

            // Set after loading, so FilePath always names the file Load looked at, whatever the
            // file itself contained.
            config.FilePath = configFilePath;

            return config;
        }

        public BaseAppConfig()
        {
            // Runs the [OnDeserializing] hook here as well, so objects made with new T() get the
            // same initialization as deserialized ones.
            SettingInitializeOnDeserializing(default(StreamingContext));
        }

        /// <summary>
        /// 설정이 저장된 경로에 파일을 덮어씁니다.
        /// </summary>
        public virtual void Save()
        {
            // FilePath must already be set, which Load guarantees. An instance created directly
            // has none.
            AtomicJsonSerializer.Serialize((T)this, FilePath);
            UpdateTime = File.GetLastWriteTime(FilePath);
        }

        [OnDeserializing]
        private void SettingInitializeOnDeserializing(StreamingContext context)
        { }
    }
}
