/*
 * Records the database schema that PredictionContext maps to. It has one parent Predictions table
 * and three child tables for classification, segmentation and text-detection results, each
 * pointing back to its parent through PredictionEntityId. Entity Framework Core compares this
 * recorded model with the current model when a migration is added, and the difference becomes that
 * migration's schema changes. Entity shapes (columns, keys, indexes and table names) are declared
 * first, and relationships follow in a second pass. If this snapshot stops matching the real
 * schema, the next migration is computed from the wrong starting point.
 */
using System;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Belsarel.VI.App.ModelingTool.Migrations.Prediction
{
    [DbContext(typeof(PredictionContext))]
    partial class PredictionContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by full type-name strings rather than typeof, so this method still
        /// compiles if the model classes are later renamed or removed.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.7");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // The database assigns Id on insert, so new rows leave it at the int default
                    // of 0 until they are saved.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BestClassName")
                        .HasColumnType("TEXT");

                    b.Property<double>("BestScore")
                        .HasColumnType("REAL");

                    b.Property<double>("BoundingBoxAngle")
                        .HasColumnType("REAL");

                    b.Property<int>("BoundingBoxHeight")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoundingBoxWidth")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoundingBoxX")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoundingBoxY")
                        .HasColumnType("INTEGER");

                    // Per-class scores are kept as one serialized JSON string, so the schema does
                    // not constrain their content.
                    b.Property<string>("ClassScoresJson")
                        .HasColumnType("TEXT");

                    // The key is non-nullable, and its link to Predictions is declared in the
                    // relationship pass below.
                    b.Property<int>("PredictionEntityId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("BestClassName");

                    b.HasIndex("BestScore");

                    b.HasIndex("BoundingBoxAngle");

                    b.HasIndex("BoundingBoxHeight");

                    b.HasIndex("BoundingBoxWidth");

                    b.HasIndex("BoundingBoxX");

                    b.HasIndex("BoundingBoxY");

                    b.HasIndex("ClassScoresJson");

                    // This index is not unique, so any number of classification rows may share one
                    // prediction, unlike the segmentation and text-detection indexes.
                    b.HasIndex("PredictionEntityId");

                    b.ToTable("ClassificationPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // DateTime values are stored in a TEXT column, so ordering and comparison in
                    // the database depend on their text form.
                    b.Property<DateTime>("EndTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("ImageFileName")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("TaskName")
                        .HasColumnType("TEXT");

                    b.Property<int>("TaskType")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("EndTime");

                    b.HasIndex("ImageFileName");

                    b.HasIndex("StartTime");

                    b.HasIndex("TaskName");

                    b.HasIndex("TaskType");

                    // The composite index leads with TaskName, so it can serve queries that filter
                    // on TaskName alone as well as on TaskName plus ImageFileName.
                    b.HasIndex("TaskName", "ImageFileName");

                    // Only this entity maps to a table name that differs from its class name. The
                    // child tables keep their class names.
                    b.ToTable("Predictions");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ImageFileName")
                        .HasColumnType("TEXT");

                    b.Property<double>("MaxScore")
                        .HasColumnType("REAL");

                    b.Property<int>("PredictionEntityId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ImageFileName");

                    b.HasIndex("MaxScore");

                    // The unique index makes the link one-to-one, so a prediction can have at most
                    // one segmentation row.
                    b.HasIndex("PredictionEntityId")
                        .IsUnique();

                    b.ToTable("SegmentationPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ImageHash")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaskImageHash")
                        .HasColumnType("TEXT");

                    b.Property<int>("PredictionEntityId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ResultJson")
                        .HasColumnType("TEXT");

                    b.Property<string>("TargetROIsJson")
                        .HasColumnType("TEXT");

                    b.Property<string>("TaskSettingsJson")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ImageHash");

                    b.HasIndex("MaskImageHash");

                    // The link to the prediction is one-to-one for the same reason, since a second
                    // row with the same PredictionEntityId would violate this index.
                    b.HasIndex("PredictionEntityId")
                        .IsUnique();

                    b.HasIndex("ResultJson");

                    b.HasIndex("TargetROIsJson");

                    b.HasIndex("TaskSettingsJson");

                    b.ToTable("TextDetectionPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // This sets up a many-to-one link with navigations on both sides: Prediction
                    // on the child and the Classifications collection on the parent. Deleting a
                    // prediction deletes its classification rows, and IsRequired forbids a row
                    // without a parent.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                        .WithMany("Classifications")
                        .HasForeignKey("PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
                {
                    // Passing null means the segmentation row has no navigation back to its
                    // prediction. Only the parent's Segmentation property reaches it.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                        .WithOne("Segmentation")
                        .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", b =>
                {
                    // This repeats the segmentation pattern for text detection: it adds no
                    // back-navigation and makes PredictionEntityId required, and deleting the
                    // prediction cascades to this row.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                        .WithOne("TextDetection")
                        .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", "PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
