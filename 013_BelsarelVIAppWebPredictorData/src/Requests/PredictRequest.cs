using Belsarel.VI.Core.Logging;
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Web.Predictor.Data.Requests
{
    /// <summary>
    /// Image has no DataMember, so only ImageBase64 goes over the wire. Image is derived from it on
    /// demand.
    /// </summary>
    [DataContract]
    public class PredictRequest : RuntimeAccessRequest
    {
        #region Members

        /// <summary>
        /// The image bytes.
        /// </summary>
        private byte[] image;
        /// <summary>
        /// Gets or sets the unique ID of the image.
        /// </summary>
        [DataMember(Name = "imageId")] public string ImageId { get; set; }
        /// <summary>
        /// Gets or sets the bytes of the image.
        /// </summary>
        public byte[] Image
        {
            get
            {
                // The bytes are decoded once and then cached. If ImageBase64 is changed later, the
                // cached bytes are not refreshed.
                if (image == null && !string.IsNullOrEmpty(ImageBase64))
                {
                    LogManager.Logger.Information($"If the bytes are queried and null but the base64 description exists, the base64 decription is transformed into bytes. - The runtime container requests automated garbage collection afterwards.");

                    // Throws FormatException when ImageBase64 is not valid base64.
                    image = Convert.FromBase64String(ImageBase64);

                    LogManager.Logger.Information($"If the bytes are queried and null but the base64 description exists, the base64 decription is transformed into bytes. - Bytes consist of '{image.Length}' length.");
                }
                return image;
            }
            set
            {
                image = value;

                LogManager.Logger.Information($"If the bytes are set, they are transformed into a base64 description. - Bytes consist of '{image.Length}' length.");

                // Both forms stay in step. Base64 grows by 4/3, so 300 bytes become 400
                // characters.
                ImageBase64 = Convert.ToBase64String(image);

                LogManager.Logger.Information($"If the bytes are set, they are transformed into a base64 description. - The runtime container requests automated garbage collection afterwards.");
            }
        }
        /// <summary>
        /// Gets or sets the base64 description of the image.
        /// </summary>
        [DataMember(Name = "imageBase64")] public string ImageBase64 { get; set; }

        #endregion
        #region (De)Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public PredictRequest() { }
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="runtimeName">The name associated with the requested runtime.</param>
        /// <param name="image">The bytes of the image.</param>
        public PredictRequest(string runtimeName, byte[] image) : base(runtimeName)
        {
            // The local time as text, formatted by the current culture.
            ImageId = $"{DateTime.Now}";
            // This assigns through Image rather than the field, so ImageBase64 is filled for
            // serialization.
            Image = image ?? throw new ArgumentNullException($"{nameof(image)}");
        }

        #endregion
    }
}
