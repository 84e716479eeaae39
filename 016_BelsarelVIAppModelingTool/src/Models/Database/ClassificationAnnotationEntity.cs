/*
 * One labelled, possibly rotated box that belongs to an AnnotationEntity. The box is stored as
 * five scalar columns: X, Y, width, height and angle. BoundingBox converts between those columns
 * and an IBoundingBox and is not mapped to the database.
 */
using Belsarel.VI.Core.Data;
using System.ComponentModel.DataAnnotations.Schema;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ClassificationAnnotationEntity
    {
        #region Public Properties

        public int Id { get; set; }
        
        /// <summary>
        /// The getter builds a new BoundingBox on every call, so changing the returned object does
        /// not update the columns; assign it back through the setter. Setting null leaves the
        /// columns unchanged.
        /// </summary>
        [NotMapped]
        public Belsarel.VI.Core.Data.IBoundingBox BoundingBox
        {
            get
            {
                Belsarel.VI.Core.Data.IBoundingBox bb = new Core.Data.BoundingBox()
                {
                    Rect = new System.Drawing.Rectangle(BoundingBoxX, BoundingBoxY, BoundingBoxWidth, BoundingBoxHeight),
                    Angle = BoundingBoxAngle
                };

                return bb;
            }
            set
            {
                if(value is not null)
                {
                    BoundingBoxX = value.Rect.X;
                    BoundingBoxY = value.Rect.Y;
                    BoundingBoxWidth = value.Rect.Width;
                    BoundingBoxHeight = value.Rect.Height;
                    BoundingBoxAngle = value.Angle;
                }
            }
        }

        public int BoundingBoxX { get; set; }

        public int BoundingBoxY { get; set; }

        public int BoundingBoxWidth { get; set; }

        public int BoundingBoxHeight { get; set; }

        public double BoundingBoxAngle { get; set; }

        public string? ClassName { get; set; }

        // AnnotationEntityID
        public int AnnotationEntityId { get; set; }
        /// <summary>
        /// Paired with AnnotationEntityId by EF's principal-type-name-plus-Id convention. Being
        /// virtual, it is loaded by the lazy-loading proxy on first access.
        /// </summary>
        public virtual AnnotationEntity Annotation { get; set; }

        #endregion Public Properties
    }
}
