/*
 * Reshapes ClassificationPredictionEntity from holding a single class name into holding the best
 * class, its score and a JSON text field of per-class scores. Up renames ClassName to
 * BestClassName, adds BestScore and ClassScoresJson, and swaps the indexes to match; Down undoes
 * each step in reverse order. The index named after the old column is dropped before the rename
 * and recreated under the new name, since renaming a column does not change an index's name.
 * BuildTargetModel records the schema right after Up, which still lacks the composite
 * TaskName/ImageFileName index that AppendIndexes adds.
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
    /// The DbContext attribute ties this migration to PredictionContext. Its ID string sorts before
    /// that of AppendIndexes, so EF Core runs it first.
    /// </summary>
    [DbContext(typeof(PredictionContext))]
    [Migration("20200405095535_UpdateClassificationPrediction")]
    public class UpdateClassificationPrediction : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The guard throws before any step is queued, so a null builder leaves no half-built
            // operation list.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // The drop has to come first. The name IX_ClassificationPredictionEntity_ClassName
            // would otherwise survive the rename and no longer match the column it covers, and
            // Down could not find the index under the new name.
            migrationBuilder.DropIndex(
                name: "IX_ClassificationPredictionEntity_ClassName",
                table: "ClassificationPredictionEntity");

            // Renaming keeps existing values: a row with ClassName "ok" reads BestClassName "ok"
            // after Up.
            migrationBuilder.RenameColumn(
                name: "ClassName",
                table: "ClassificationPredictionEntity",
                newName: "BestClassName");

            // BestScore is non-nullable, so existing rows need a value. Each one gets 0.0, which
            // afterwards looks the same as a real zero score.
            migrationBuilder.AddColumn<double>(
                name: "BestScore",
                table: "ClassificationPredictionEntity",
                nullable: false,
                defaultValue: 0.0);

            // ClassScoresJson is nullable with no default, so existing rows get null. Continuing
            // the example, the "ok" row ends with BestScore 0.0 and ClassScoresJson null.
            migrationBuilder.AddColumn<string>(
                name: "ClassScoresJson",
                table: "ClassificationPredictionEntity",
                nullable: true);

            // Each changed column gets one single-column index, named after its table and column,
            // so Down can drop it by the same string.
            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BestClassName",
                table: "ClassificationPredictionEntity",
                column: "BestClassName");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BestScore",
                table: "ClassificationPredictionEntity",
                column: "BestScore");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_ClassScoresJson",
                table: "ClassificationPredictionEntity",
                column: "ClassScoresJson");
        }

        /// <summary>
        /// Reverses Up step by step in the opposite order. Values in BestScore and ClassScoresJson
        /// are discarded, while BestClassName values return under ClassName.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // The indexes go before the columns they cover, so no index still refers to BestScore
            // or ClassScoresJson when those columns are dropped.
            migrationBuilder.DropIndex(
                name: "IX_ClassificationPredictionEntity_BestClassName",
                table: "ClassificationPredictionEntity");

            migrationBuilder.DropIndex(
                name: "IX_ClassificationPredictionEntity_BestScore",
                table: "ClassificationPredictionEntity");

            migrationBuilder.DropIndex(
                name: "IX_ClassificationPredictionEntity_ClassScoresJson",
                table: "ClassificationPredictionEntity");

            migrationBuilder.DropColumn(
                name: "BestScore",
                table: "ClassificationPredictionEntity");

            migrationBuilder.DropColumn(
                name: "ClassScoresJson",
                table: "ClassificationPredictionEntity");

            // The column is renamed back only after the index under the new name is gone. The
            // index is then recreated under the old name, so the schema again matches its state
            // before Up.
            migrationBuilder.RenameColumn(
                name: "BestClassName",
                table: "ClassificationPredictionEntity",
                newName: "ClassName");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_ClassName",
                table: "ClassificationPredictionEntity",
                column: "ClassName");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.3");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The target model already shows the renamed and added columns, with their
                    // TEXT and REAL column types.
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

                    // At this point Predictions has only single-column indexes; there is no
                    // composite TaskName/ImageFileName index yet.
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

                    // The unique foreign-key index keeps each segmentation row one-to-one with its
                    // prediction.
                    b.HasIndex("PredictionEntityId")
                        .IsUnique();

                    b.ToTable("SegmentationPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // Deleting a prediction cascades to its classification rows, and IsRequired
                    // means a classification cannot exist without a prediction.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                        .WithMany("Classifications")
                        .HasForeignKey("PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
                {
                    // The null navigation leaves the segmentation side without a property back to
                    // the prediction. The explicit type argument makes
                    // SegmentationPredictionEntity the dependent that carries the foreign key.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                        .WithOne("Segmentation")
                        .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
