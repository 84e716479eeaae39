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
    [Migration("20210917075257_AppendTextDetectionPredictionEntity")]
    public class AppendTextDetectionPredictionEntity : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder is null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }
            migrationBuilder.CreateTable(
                name: "TextDetectionPredictionEntity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ResultJson = table.Column<string>(nullable: true),
                    TaskSettingsJson = table.Column<string>(nullable: true),
                    PredictionEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TextDetectionPredictionEntity", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TextDetectionPredictionEntity_Predictions_PredictionEntityId",
                        column: x => x.PredictionEntityId,
                        principalTable: "Predictions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_PredictionEntityId",
                table: "TextDetectionPredictionEntity",
                column: "PredictionEntityId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_ResultJson",
                table: "TextDetectionPredictionEntity",
                column: "ResultJson");

            migrationBuilder.CreateIndex(
                name: "IX_TextDetectionPredictionEntity_TaskSettingsJson",
                table: "TextDetectionPredictionEntity",
                column: "TaskSettingsJson");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder is null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }
            migrationBuilder.DropTable(
                name: "TextDetectionPredictionEntity");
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

                b.Property<int>("PredictionEntityId")
                    .HasColumnType("INTEGER");

                b.Property<string>("ResultJson")
                    .HasColumnType("TEXT");

                b.Property<string>("TaskSettingsJson")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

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
