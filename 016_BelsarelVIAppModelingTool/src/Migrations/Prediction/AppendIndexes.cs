/*
 * Adds a composite index over TaskName and ImageFileName to the Predictions table and removes it
 * again on rollback. Up and Down both refer to the index by the same name string, so the two must
 * stay in step for a rollback to find what Up created. BuildTargetModel describes the whole
 * prediction schema as it stands once Up has run. In that schema, Predictions rows own many
 * classification rows and at most one segmentation row, and both kinds of child row are deleted
 * along with their parent.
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
    /// The DbContext attribute binds this migration to PredictionContext. Its migration ID string
    /// sorts after the one on UpdateClassificationPrediction, so EF Core applies it after that
    /// migration.
    /// </summary>
    [DbContext(typeof(PredictionContext))]
    [Migration("20200508065205_AppendIndexes")]
    public class AppendIndexes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The guard runs before any operation is queued, so a null builder throws before the
            // index step is recorded.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Column order matters here. The index leads with TaskName, so it serves lookups by
            // TaskName alone or by TaskName plus ImageFileName, but not by ImageFileName alone.
            // The single-column indexes on both columns stay in place.
            migrationBuilder.CreateIndex(
                name: "IX_Predictions_TaskName_ImageFileName",
                table: "Predictions",
                columns: new[] { "TaskName", "ImageFileName" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Dropping by name removes only this composite index; the single-column TaskName and
            // ImageFileName indexes are untouched.
            migrationBuilder.DropIndex(
                name: "IX_Predictions_TaskName_ImageFileName",
                table: "Predictions");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.3");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // Id is the key and is generated by the database on insert, so new entities
                    // leave it unset.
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

                    // Every non-key column of this table carries its own single-column index. The
                    // index on PredictionEntityId is not unique, which lets many classification
                    // rows share one prediction.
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

                    // DateTime properties are mapped to TEXT columns.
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

                    // This is the composite index created in Up, and it is the only index here
                    // that the UpdateClassificationPrediction target model lacks.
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

                    // The unique index on the foreign key limits each prediction to at most one
                    // segmentation row.
                    b.HasIndex("PredictionEntityId")
                        .IsUnique();

                    b.ToTable("SegmentationPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // This is a required one-to-many link: a classification row must reference an
                    // existing prediction, and deleting the prediction deletes its
                    // classifications.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                        .WithMany("Classifications")
                        .HasForeignKey("PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
                {
                    // Passing null as the navigation means the segmentation side has no property
                    // back to its prediction, while the prediction exposes the link as
                    // Segmentation. The dependent type is named explicitly because a one-to-one
                    // link has no default side to hold the foreign key.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                        .WithOne("Segmentation")
                        .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
