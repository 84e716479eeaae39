/*
 * Named group of images. Images join a group through ImageGroupRelationEntity rows, and Name is an
 * indexed column that must be set.
 */
using System.ComponentModel.DataAnnotations;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ImageGroupEntity
    {
        #region Public Properties

        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        #endregion Public Properties
    }
}
