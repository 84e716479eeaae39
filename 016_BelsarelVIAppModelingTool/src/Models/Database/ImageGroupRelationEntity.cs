/*
 * Join row linking one image to one group. The two id properties form the composite key set in
 * ImageContext, and both navigations load lazily.
 */
namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ImageGroupRelationEntity
    {
        #region Public Properties

        // composit keys
        public int ImageEntityId { get; set; }
        public virtual ImageEntity ImageEntity { get; set; }

        // composit keys
        public int ImageGroupEntityId { get; set; }
        public virtual ImageGroupEntity ImageGroupEntity { get; set; }

        #endregion Public Properties
    }
}
