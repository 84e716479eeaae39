/*
 * Exposes an image group record's id and name; the record can be swapped later through
 * UpdateImageGroupEntity, and both that method and the constructor reject null.
 */
using System;
using Belsarel.VI.App.ModelingTool.Models.Database;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class DatabaseImageGroup
    {
        private ImageGroupEntity entity;

        public int Id => entity.Id;

        public string Name => entity.Name;

        public DatabaseImageGroup(ImageGroupEntity imageGroupEntity)
        {
            this.entity = imageGroupEntity ?? throw new ArgumentNullException("imageGroupEntity");
        }

        public void UpdateImageGroupEntity(ImageGroupEntity imageGroupEntity)
        {
            this.entity = imageGroupEntity ?? throw new ArgumentNullException("imageGroupEntity");
        }
    }
}
