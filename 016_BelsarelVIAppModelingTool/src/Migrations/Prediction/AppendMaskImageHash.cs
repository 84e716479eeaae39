/*
 * Schema migration for the prediction database that adds a nullable MaskImageHash text column,
 * with a non-unique index over it, to the TextDetectionPredictionEntity table. Up adds the column
 * first and then the index, and Down removes them in the opposite order so the index never
 * outlives its column. BuildTargetModel describes the whole model as it stands once Up has run.
 * That model matches the one in AppendTargetROIsJson except for the MaskImageHash property and its
 * index.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Belsarel.VI.App.ModelingTool.Models.Database;

namespace Belsarel.VI.App.ModelingTool.Migrations.Prediction
{
    /// <summary>
    /// The DbContext attribute binds this migration to PredictionContext. Migrations are ordered by
    /// id, and this id sorts after AppendTargetROIsJson's, so that migration's TargetROIsJson
    /// column already exists when this one runs.
    /// </summary>
    [DbContext(typeof(PredictionContext))]
    [Migration("20211014065043_AppendMaskImageHash")]
    public class AppendMaskImageHash : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Throws ArgumentNullException up front rather than a NullReferenceException on the
            // first builder call.
            if (migrationBuilder == null) throw new ArgumentNullException(nameof(migrationBuilder));

            // Nullable, so rows already in the table get NULL and no default value is needed; a
            // non-nullable column would require one.
            migrationBuilder.AddColumn<string>(
                name: "MaskImageHash",
                table: "TextDetectionPredictionEntity",
                nullable: true);

            // The index is not unique, so any number of rows may share a hash value or hold NULL.
            // Its name must match the one Down drops exactly.
            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_MaskImageHash",
                table: "TextDetectionPredictionEntity",
                column: "MaskImageHash");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null) throw new ArgumentNullException(nameof(migrationBuilder));

            // The index goes first because it is built on the column; dropping the column while
            // the index still refers to it would be out of order.
            migrationBuilder.DropIndex(
                name: "IX_TextDetectionPredictionEntity_MaskImageHash",
                table: "TextDetectionPredictionEntity");

            migrationBuilder.DropColumn(
                name: "MaskImageHash",
                table: "TextDetectionPredictionEntity");
        }

        /// <summary>
        /// Builds the model as of this migration; it only describes entities, keys, indexes and
        /// relationships and changes no stored data.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "3.1.7");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
            {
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

                b.Property<string>("ClassScoresJson")
                    .HasColumnType("TEXT");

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

                b.HasIndex("PredictionEntityId");

                b.ToTable("ClassificationPredictionEntity");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                // DateTime properties are recorded with a TEXT column type, the same as StartTime
                // below.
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

                // This composite index covers lookups by TaskName together with ImageFileName,
                // besides the single-column indexes on each.
                b.HasIndex("TaskName", "ImageFileName");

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

                // The unique index on the foreign key allows at most one segmentation row per
                // Predictions row, which backs the one-to-one link declared at the end.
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

                // The property added by Up, recorded here so the model agrees with the new column;
                // its index follows among the table's indexes.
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

                // Unique, so each prediction has at most one text detection row.
                b.HasIndex("PredictionEntityId")
                    .IsUnique();

                b.HasIndex("ResultJson");

                b.HasIndex("TargetROIsJson");

                b.HasIndex("TaskSettingsJson");

                b.ToTable("TextDetectionPredictionEntity");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
            {
                // Many classification rows per prediction, navigable as Prediction on this side
                // and Classifications on the other. The foreign key is required and cascades, so
                // deleting a Predictions row deletes its classifications.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                    .WithMany("Classifications")
                    .HasForeignKey("PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
            {
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                    .WithOne("Segmentation")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", b =>
            {
                // One-to-one with no navigation on this side (null); cascade delete removes the
                // text detection row together with its prediction.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                    .WithOne("TextDetection")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", "PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
