/*
 * One predicted region belonging to a PredictionEntity. It holds the region, the best class with
 * its score, and the full per-class score map. The region is stored as five scalar columns behind
 * the unmapped ROI property. The score map is stored as JSON text in ClassScoresJson and exposed,
 * after lazy deserialization, through the unmapped ClassScores property.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ClassificationPredictionEntity
    {
        #region Public Properties

        public int Id { get; set; }

        /// <summary>
        /// Same conversion as the other box entities: each get returns a new object, and setting
        /// null changes nothing.
        /// </summary>
        [NotMapped]
        public Belsarel.VI.Core.Data.IBoundingBox ROI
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

        public string? BestClassName { get; set; }

        public double BestScore { get; set; }

        /// <summary>
        /// Cache for the deserialized score map, filled on first read or by the setter.
        /// </summary>
        private IReadOnlyDictionary<string, double>? _ClassScores;
        [NotMapped]
        public IReadOnlyDictionary<string, double>? ClassScores
        {
            get
            {
                // Parses only when nothing is cached and the JSON is non-empty. After that, direct
                // writes to ClassScoresJson are not seen by this getter until a new entity
                // instance is loaded.
                if(_ClassScores is null && string.IsNullOrEmpty(ClassScoresJson) == false)
                {
                    _ClassScores = Belsarel.VI.Core.Serialization.JsonSerializer.FromJsonString<Dictionary<string, double>>(ClassScoresJson);
                }

                return _ClassScores;
            }
            set
            {
                _ClassScores = value;
                // Null and an empty map are both stored as "". For example, after setting an empty
                // map and reloading the row, ClassScores reads back as null rather than empty.
                if(value is null)
                {
                    ClassScoresJson = "";
                }
                else
                {
                    if(value.Any() == false)
                    {
                        ClassScoresJson = "";
                    }
                    else
                    {
                        // A non-empty map such as {"a":0.9,"b":0.1} is written as JSON text and
                        // read back into the same keys and values.
                        ClassScoresJson = Belsarel.VI.Core.Serialization.JsonSerializer.ToJsonString(value);
                    }
                }
            }
        }

        /// <summary>
        /// Mapped column behind ClassScores. Write through ClassScores so the cache and the column
        /// stay in step.
        /// </summary>
        public string ClassScoresJson { get; set; }

        // PredictionEntityID
        public int PredictionEntityId { get; set; }
        /// <summary>
        /// Paired with PredictionEntityId by the principal-type-name-plus-Id convention, and loaded
        /// lazily on first access.
        /// </summary>
        public virtual PredictionEntity? Prediction { get; set; }

        #endregion Public Properties
    }
}
