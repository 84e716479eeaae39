/*
 * Defines the first schema migration for the annotation database, against SQLite. Up creates a
 * parent Annotations table and two child tables, ClassificationAnnotations and
 * SegmentationAnnotationEntity, which point back to it through AnnotationEntityId; it then adds
 * lookup indexes. Down drops the same three tables, children before parent. BuildTargetModel
 * describes, in EF Core model terms, the entities, keys, indexes and relationships this schema
 * matches. Up must create Annotations before the child tables, because their foreign keys name it
 * as the principal table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Belsarel.VI.App.ModelingTool.Models.Database;

namespace Belsarel.VI.App.ModelingTool.Migrations.Annotation
{
    /// <summary>
    /// The DbContext attribute binds this migration to AnnotationContext, so only that context's
    /// database receives it. The Migration id is the string EF Core sorts migrations by and records
    /// once the migration has been applied.
    /// </summary>
    [DbContext(typeof(AnnotationContext))]
    [Migration("20200404073659_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// Builds the whole schema from an empty database. The steps run in the order written, so
        /// parent tables come before the tables that reference them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Guards against a null builder before any schema operation is queued, so nothing
            // partial is built.
            if (migrationBuilder == null)
            {
                throw new System.ArgumentNullException("migrationBuilder");
            }

            // Parent table: one row per annotated image. Id gets SQLite autoincrement, so the
            // database assigns it on insert. ImageFileName and TaskName may be null, while
            // TaskType and UseTraining must always hold a value.
            migrationBuilder.CreateTable(
                name: "Annotations",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TaskType = table.Column<int>(nullable: false),
                    ImageFileName = table.Column<string>(nullable: true),
                    TaskName = table.Column<string>(nullable: true),
                    UseTraining = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Annotations", x => x.Id);
                });

            // Each row holds one labelled box within an annotation: an integer position and size,
            // a double angle and a nullable class name.
            migrationBuilder.CreateTable(
                name: "ClassificationAnnotations",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BoundingBoxX = table.Column<int>(nullable: false),
                    BoundingBoxY = table.Column<int>(nullable: false),
                    BoundingBoxWidth = table.Column<int>(nullable: false),
                    BoundingBoxHeight = table.Column<int>(nullable: false),
                    BoundingBoxAngle = table.Column<double>(nullable: false),
                    ClassName = table.Column<string>(nullable: true),
                    AnnotationEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassificationAnnotations", x => x.Id);
                    // Cascade delete means removing an Annotations row also removes every
                    // classification row that points at it. AnnotationEntityId is non-nullable, so
                    // a classification row cannot exist without a parent.
                    table.ForeignKey(
                        name: "FK_ClassificationAnnotations_Annotations_AnnotationEntityId",
                        column: x => x.AnnotationEntityId,
                        principalTable: "Annotations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds segmentation data for an annotation: its own image file name and an integer
            // DetectStatus. It is tied to the parent by the same kind of required, cascading
            // foreign key.
            migrationBuilder.CreateTable(
                name: "SegmentationAnnotationEntity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ImageFileName = table.Column<string>(nullable: true),
                    DetectStatus = table.Column<int>(nullable: false),
                    AnnotationEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SegmentationAnnotationEntity", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SegmentationAnnotationEntity_Annotations_AnnotationEntityId",
                        column: x => x.AnnotationEntityId,
                        principalTable: "Annotations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The four Annotations indexes cover the columns queries can filter on. None of them
            // is unique, so duplicate file names or task names are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Annotations_ImageFileName",
                table: "Annotations",
                column: "ImageFileName");

            migrationBuilder.CreateIndex(
                name: "IX_Annotations_TaskName",
                table: "Annotations",
                column: "TaskName");

            migrationBuilder.CreateIndex(
                name: "IX_Annotations_TaskType",
                table: "Annotations",
                column: "TaskType");

            migrationBuilder.CreateIndex(
                name: "IX_Annotations_UseTraining",
                table: "Annotations",
                column: "UseTraining");

            // This index is non-unique, so one annotation may own any number of classification
            // rows.
            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_AnnotationEntityId",
                table: "ClassificationAnnotations",
                column: "AnnotationEntityId");

            // Each bounding-box column gets its own single-column index. Every insert or update of
            // a box therefore also updates six indexes on top of the foreign-key index.
            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_BoundingBoxAngle",
                table: "ClassificationAnnotations",
                column: "BoundingBoxAngle");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_BoundingBoxHeight",
                table: "ClassificationAnnotations",
                column: "BoundingBoxHeight");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_BoundingBoxWidth",
                table: "ClassificationAnnotations",
                column: "BoundingBoxWidth");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_BoundingBoxX",
                table: "ClassificationAnnotations",
                column: "BoundingBoxX");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_BoundingBoxY",
                table: "ClassificationAnnotations",
                column: "BoundingBoxY");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationAnnotations_ClassName",
                table: "ClassificationAnnotations",
                column: "ClassName");

            // The unique index limits each annotation to at most one segmentation row. For
            // example, a second insert with AnnotationEntityId 5 fails while a row with 5 already
            // exists. This matches the one-to-one relationship declared further down.
            migrationBuilder.CreateIndex(
                name: "IX_SegmentationAnnotationEntity_AnnotationEntityId",
                table: "SegmentationAnnotationEntity",
                column: "AnnotationEntityId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SegmentationAnnotationEntity_DetectStatus",
                table: "SegmentationAnnotationEntity",
                column: "DetectStatus");

            migrationBuilder.CreateIndex(
                name: "IX_SegmentationAnnotationEntity_ImageFileName",
                table: "SegmentationAnnotationEntity",
                column: "ImageFileName");
        }

        /// <summary>
        /// Undoes Up by removing all three tables, which also deletes any data they hold.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new System.ArgumentNullException("migrationBuilder");
            }

            // Child tables are dropped before Annotations, so no remaining foreign key ever
            // references a table that is already gone.
            migrationBuilder.DropTable(
                name: "ClassificationAnnotations");

            migrationBuilder.DropTable(
                name: "SegmentationAnnotationEntity");

            migrationBuilder.DropTable(
                name: "Annotations");
        }

        /// <summary>
        /// Describes the model as it stands after this migration, using entity type names as
        /// strings rather than CLR types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", b =>
            {
                // ValueGeneratedOnAdd corresponds to the autoincrement annotation in Up: EF Core
                // leaves Id unset on insert and reads back the value the database assigns.
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("ImageFileName")
                    .HasColumnType("TEXT");

                b.Property<string>("TaskName")
                    .HasColumnType("TEXT");

                b.Property<int>("TaskType")
                    .HasColumnType("INTEGER");

                // SQLite has no boolean type, so UseTraining is stored as an INTEGER, 0 for false
                // and 1 for true.
                b.Property<bool>("UseTraining")
                    .HasColumnType("INTEGER");

                b.HasKey("Id");

                b.HasIndex("ImageFileName");

                b.HasIndex("TaskName");

                b.HasIndex("TaskType");

                b.HasIndex("UseTraining");

                b.ToTable("Annotations");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationAnnotationEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("AnnotationEntityId")
                    .HasColumnType("INTEGER");

                // The angle is the only floating-point column, stored as REAL. All other box
                // fields are INTEGER.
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

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", b =>
            {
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

                // IsUnique mirrors the unique index created in Up. It is what lets the model treat
                // Segmentation as a single reference instead of a collection.
                b.HasIndex("AnnotationEntityId")
                    .IsUnique();

                b.HasIndex("DetectStatus");

                b.HasIndex("ImageFileName");

                b.ToTable("SegmentationAnnotationEntity");
            });

            // Relationships are declared in separate blocks after all three entities exist, so
            // each HasOne can name an entity that is already registered.
            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationAnnotationEntity", b =>
            {
                // The Annotation navigation on the child is paired with a Classifications
                // collection on the parent: a one-to-many relationship. IsRequired matches the
                // non-null foreign-key column, and Cascade matches the database rule created in
                // Up.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", "Annotation")
                    .WithMany("Classifications")
                    .HasForeignKey("AnnotationEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", b =>
            {
                // This is one-to-one, paired with a single Segmentation navigation on the parent.
                // HasForeignKey names the dependent entity explicitly, because with WithOne either
                // side could otherwise hold the key.
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.AnnotationEntity", "Annotation")
                    .WithOne("Segmentation")
                    .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationAnnotationEntity", "AnnotationEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
