/*
 * Schema migration for the prediction database that adds a nullable TargetROIsJson text column,
 * with a non-unique index, to the TextDetectionPredictionEntity table. Up creates the column and
 * then its index, and Down drops the index before the column. BuildTargetModel records the model
 * as it stands after Up: it already has TargetROIsJson but not MaskImageHash, which the later
 * AppendMaskImageHash migration adds.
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
    /// Tied to PredictionContext; this migration id sorts before AppendMaskImageHash's, so it is
    /// applied first and reverted last.
    /// </summary>
    [DbContext(typeof(PredictionContext))]
    [Migration("20211014011630_AppendTargetROIsJson")]
    public class AppendTargetROIsJson : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A null builder fails at once with ArgumentNullException, before any schema operation
            // is queued.
            if (migrationBuilder == null) throw new ArgumentNullException(nameof(migrationBuilder));

            // Nullable, so existing rows get NULL for the new column and no default value has to
            // be given.
            migrationBuilder.AddColumn<string>(
                name: "TargetROIsJson",
                table: "TextDetectionPredictionEntity",
                nullable: true);

            // Plain index with duplicates and NULLs allowed; the name is repeated word for word in
            // Down.
            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_TargetROIsJson",
                table: "TextDetectionPredictionEntity",
                column: "TargetROIsJson");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null) throw new ArgumentNullException(nameof(migrationBuilder));

            // Removing the index before its column keeps the steps valid; the name has to match
            // the one created in Up.
            migrationBuilder.DropIndex(
                name: "IX_TextDetectionPredictionEntity_TargetROIsJson",
                table: "TextDetectionPredictionEntity");

            migrationBuilder.DropColumn(
                name: "TargetROIsJson",
                table: "TextDetectionPredictionEntity");
        }

        /// <summary>
        /// Describes the model at this point in the migration sequence; it defines tables, indexes
        /// and relationships and moves no data.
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

                // Both DateTime properties of Predictions are given a TEXT column type.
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

                // The composite index on TaskName and ImageFileName sits next to the single-column
                // indexes on the same fields.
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

                // The unique index on PredictionEntityId limits each prediction to one
                // segmentation row.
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

                b.Property<int>("PredictionEntityId")
                    .HasColumnType("INTEGER");

                b.Property<string>("ResultJson")
                    .HasColumnType("TEXT");

                // The property created by Up. There is no MaskImageHash property yet, since that
                // column arrives only with the next migration.
                b.Property<string>("TargetROIsJson")
                    .HasColumnType("TEXT");

                b.Property<string>("TaskSettingsJson")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("ImageHash");

                // Unique, giving each Predictions row at most one text detection row.
                b.HasIndex("PredictionEntityId")
                    .IsUnique();

                b.HasIndex("ResultJson");

                b.HasIndex("TargetROIsJson");

                b.HasIndex("TaskSettingsJson");

                b.ToTable("TextDetectionPredictionEntity");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
            {
                // Required many-to-one link with cascade delete: removing a prediction also
                // removes every classification row that points to it.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                    .WithMany("Classifications")
                    .HasForeignKey("PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
            {
                // One-to-one link without a navigation on this side; the dependent row is deleted
                // along with its prediction.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                    .WithOne("Segmentation")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", b =>
            {
                // Same one-to-one, cascading pattern as segmentation, exposed on the prediction
                // side as TextDetection.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                    .WithOne("TextDetection")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", "PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
