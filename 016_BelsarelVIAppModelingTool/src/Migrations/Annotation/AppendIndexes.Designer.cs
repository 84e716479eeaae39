using Belsarel.VI.App.ModelingTool.Models.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Belsarel.VI.App.ModelingTool.Migrations.Annotation {
    [DbContext(typeof(AnnotationContext))]
    [Migration("20200508064849_AppendIndexes")]
    public class AppendIndexes : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.CreateIndex(
                name: "IX_Annotations_TaskName_ImageFileName",
                table: "Annotations",
                columns: new[] { "TaskName", "ImageFileName" });
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropIndex(
                name: "IX_Annotations_TaskName_ImageFileName",
                table: "Annotations");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder) {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.3");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", b => {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("ImageFileName")
                    .HasColumnType("TEXT");

                b.Property<string>("TaskName")
                    .HasColumnType("TEXT");

                b.Property<int>("TaskType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("UseTraining")
                    .HasColumnType("INTEGER");

                b.HasKey("Id");

                b.HasIndex("ImageFileName");

                b.HasIndex("TaskName");

                b.HasIndex("TaskType");

                b.HasIndex("UseTraining");

                b.HasIndex("TaskName", "ImageFileName");

                b.ToTable("Annotations");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationAnnotationEntity", b => {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("AnnotationEntityId")
                    .HasColumnType("INTEGER");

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

                b.Property<string>("ClassName")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("AnnotationEntityId");

                b.HasIndex("BoundingBoxAngle");

                b.HasIndex("BoundingBoxHeight");

                b.HasIndex("BoundingBoxWidth");

                b.HasIndex("BoundingBoxX");

                b.HasIndex("BoundingBoxY");

                b.HasIndex("ClassName");

                b.ToTable("ClassificationAnnotations");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", b => {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("AnnotationEntityId")
                    .HasColumnType("INTEGER");

                b.Property<int>("DetectStatus")
                    .HasColumnType("INTEGER");

                b.Property<string>("ImageFileName")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("AnnotationEntityId")
                    .IsUnique();

                b.HasIndex("DetectStatus");

                b.HasIndex("ImageFileName");

                b.ToTable("SegmentationAnnotationEntity");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationAnnotationEntity", b => {
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", "Annotation")
                    .WithMany("Classifications")
                    .HasForeignKey("AnnotationEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", b => {
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", "Annotation")
                    .WithOne("Segmentation")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", "AnnotationEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
