using System;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

// ReSharper disable file

namespace Belsarel.VI.App.ModelingTool.Migrations.Prediction
{
    [DbContext(typeof(PredictionContext))]
    [Migration("20210928090631_AppendImageHash")]
    public class AppendImageHash : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder is null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }
            migrationBuilder.AddColumn<string>(
                name: "ImageHash",
                table: "TextDetectionPredictionEntity",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_ImageHash",
                table: "TextDetectionPredictionEntity",
                column: "ImageHash");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder is null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }
            migrationBuilder.DropIndex(
                name: "IX_TextDetectionPredictionEntity_ImageHash",
                table: "TextDetectionPredictionEntity");

            migrationBuilder.DropColumn(
                name: "ImageHash",
                table: "TextDetectionPredictionEntity");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.7");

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

                b.Property<string>("TaskSettingsJson")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("ImageHash");

                b.HasIndex("PredictionEntityId")
                    .IsUnique();

                b.HasIndex("ResultJson");

                b.HasIndex("TaskSettingsJson");

                b.ToTable("TextDetectionPredictionEntity");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
            {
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
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                    .WithOne("TextDetection")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.TextDetectionPredictionEntity", "PredictionEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
