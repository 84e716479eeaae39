/*
 * Holds an image's name, extension and comment. The public virtual properties are not serialized;
 * they wrap protected properties that are, so subclasses can override access while the stored keys
 * stay "name", "imageFileExtension" and "comment".
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract]
    public class ImageAdditionalAttribute
    {
        [IgnoreDataMember]
        public virtual string Name
        {
            get
            {
                return InnerName;
            }

            set
            {
                InnerName = value;
            }
        }
        [DataMember(Name = "name")]
        protected string InnerName { get; set; } = "";

        [DataMember(Name = "imageFileExtension")]
        protected string InnerImageFileExtension { get; set; }

        [IgnoreDataMember]
        public virtual string ImageFileExtension
        {
            get
            {
                return InnerImageFileExtension;
            }

            set
            {
                InnerImageFileExtension = value;
            }
        }

        public string ImageFileName
        {
            get
            {
                // Plain concatenation adds no dot, so the extension carries its own: "img01" and
                // ".png" give "img01.png", and an unset null extension leaves just the name.
                return Name + ImageFileExtension;
            }
        }

        [IgnoreDataMember]
        public virtual string Comment
        {
            get
            {
                return InnerComment;
            }

            set
            {
                InnerComment = value;
            }
        }
        [DataMember(Name = "comment")]
        protected string InnerComment { get; set; } = "";
    }
}
