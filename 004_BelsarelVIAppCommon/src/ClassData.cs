/*
 * Holds one named class with a display color, serialized by data contract as "name" and a
 * "classColor" string. The color crosses serialization only through the string property, which
 * converts to and from System.Drawing.Color and records that a color was read. The constructors
 * set Transparent or a given color, while deserialization starts from Red through the
 * OnDeserializing hook, so data without "classColor" yields Red with IsFoundColor false.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [Serializable]
    [DataContract]
    public class ClassData
    {
        #region Field & Property

        public static readonly string DefaultClassName = "Unnamed";

        /// <summary>
        /// Set only by the ConvertColorFromString setter; the constructors and UpdateClassColor
        /// leave it unchanged, so it tells whether a color string was ever assigned.
        /// </summary>
        private bool _IsFoundColor = false;

        /// <summary>
        /// Not a data member, so it is not written out, and a deserialized instance stays false
        /// until SetUnknownClass is called.
        /// </summary>
        public bool IsUnknownClass { get; private set; }

        [DataMember(Name = "name")]
        public string ClassName { get; private set; }

        public bool IsFoundColor => _IsFoundColor;

        [IgnoreDataMember]
        public Color ClassColor { get => _ClassColor; private set => _ClassColor = value; }

        /// <summary>
        /// 반드시 <see cref="ClassColor"/> 대신 사용하세요.
        /// 색상값(hex or named)의 획득 및 수정에 사용되는 색상 프로퍼티입니다.
        /// 직렬화 되지 않는 <see cref="ClassColor"/> 프로퍼티는 TypeConverter를 사용하기 어려운 환경 혹은 
        /// 서로 다른 여러 색상포멧을 지원하기 위해 Getter와 Setter를 통해 색상값을 변환하는 방식을 채택하였습니다.
        /// https://docs.microsoft.com/ko-kr/dotnet/standard/serialization/system-text-json-converters-how-to?pivots=dotnet-core-3-1#invoke-the-built-in-json-converter
        /// </summary>
        [DataMember(Name = "classColor")]
        public string ConvertColorFromString
        {
            get
            {
                // ColorTranslator writes a named color by its name and any other as "#RRGGBB", so
                // alpha is not kept.
                return ColorTranslator.ToHtml(_ClassColor);
            }
            set
            {
                // An unparsable string makes FromHtml throw before the flag below is set, so the
                // flag keeps its previous value.
                _ClassColor = ColorTranslator.FromHtml(value);
                _IsFoundColor = true;
            }
        }

        private Color _ClassColor = Color.Red;

        #endregion
        #region Constructor

        public ClassData(string className)
        {
            ClassName = className ?? throw new ArgumentNullException(nameof(className));
            ClassColor = Color.Transparent;
        }

        public ClassData(string className, Color color)
        {
            ClassName = className ?? throw new ArgumentNullException(nameof(className));
            ClassColor = color;
        }

        #endregion

        public void SetUnknownClass()
        {
            IsUnknownClass = true;
        }

        public void UpdateClassName(string className)
        {
            ClassName = className ?? throw new ArgumentNullException(nameof(className));
        }

        public void UpdateClassColor(Color color)
        {
            ClassColor = color;
        }

        [OnDeserializing]
        private void InitializeClassColor(StreamingContext streamingContext)
        {
            ClassColor = Color.Red;
        }
    }
}
