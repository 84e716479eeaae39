/*
 * One stored image with its registration and update times, file name, comment and thumbnail file
 * name. The string columns start as empty strings, so a new entity already satisfies the Required
 * columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ImageEntity
    {
        #region Public Properties

        public int Id { get; set; }

        [Required]
        public DateTime RegistrationTime { get; set; }

        [Required]
        public DateTime UpdateTime { get; set; }

        [Required]
        public string FileName { get; set; } = "";

        [Required]
        public string Comment { get; set; } = "";

        public string ThumbnailFileName { get; set; } = "";

        #endregion Public Properties
    }
}
