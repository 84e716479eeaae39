/*
 * Creates and removes the SQLite schema that stores prediction runs, the bounding-box
 * classification results that belong to them, and a segmentation result for each run. Up builds
 * the Predictions table first, then the two dependent tables that point at it, then every index;
 * Down drops the dependent tables before Predictions. BuildTargetModel describes the same three
 * entities and their relationships as a model, so Entity Framework can compare it with the current
 * model when later migrations are added. The table, column and index names in all three methods
 * must stay in step with each other.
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
    /// The DbContext attribute ties this migration to PredictionContext, so it is applied only to
    /// that context's database, and the Migration attribute's identifier is the key Entity
    /// Framework records in its history table and uses to order migrations.
    /// </summary>
    [DbContext(typeof(PredictionContext))]
    [Migration("20200404073356_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// Applies the schema by issuing the table and index operations in the order written, which
        /// Entity Framework turns into SQL for the configured provider.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Fails fast with ArgumentNullException instead of a NullReferenceException on the
            // first CreateTable call.
            if (migrationBuilder == null)
                throw new ArgumentNullException(nameof(migrationBuilder));

            // Predictions is created first because both later tables declare foreign keys to its
            // Id column. The Sqlite:Autoincrement annotation makes Id an AUTOINCREMENT key, so
            // SQLite assigns it on insert and does not reuse values of deleted rows.
            migrationBuilder.CreateTable(
                name: "Predictions",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TaskType = table.Column<int>(nullable: false),
                    TaskName = table.Column<string>(nullable: true),
                    ImageFileName = table.Column<string>(nullable: true),
                    StartTime = table.Column<DateTime>(nullable: false),
                    EndTime = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only key; the child tables reference it through
                    // PredictionEntityId.
                    table.PrimaryKey("PK_Predictions", x => x.Id);
                });

            // Each row is one classified region of a prediction: an integer box given by X, Y,
            // width and height, a floating-point angle, and a class name that may be null.
            // PredictionEntityId is not nullable, so every row must belong to an existing
            // prediction.
            migrationBuilder.CreateTable(
                name: "ClassificationPredictionEntity",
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
                    PredictionEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // A surrogate Id is used rather than PredictionEntityId, so one prediction can
                    // own any number of classification rows.
                    table.PrimaryKey("PK_ClassificationPredictionEntity", x => x.Id);
                    // With Cascade, deleting a Predictions row also deletes all of its
                    // classification rows in the database.
                    table.ForeignKey(
                        name: "FK_ClassificationPredictionEntity_Predictions_PredictionEntityId",
                        column: x => x.PredictionEntityId,
                        principalTable: "Predictions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds one segmentation result per prediction, with its best score and an image file
            // name that may be null.
            migrationBuilder.CreateTable(
                name: "SegmentationPredictionEntity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MaxScore = table.Column<double>(nullable: false),
                    ImageFileName = table.Column<string>(nullable: true),
                    PredictionEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is its own Id; the one-to-one limit comes from the unique
                    // index on PredictionEntityId created below.
                    table.PrimaryKey("PK_SegmentationPredictionEntity", x => x.Id);
                    // Cascade here likewise removes a prediction's segmentation row when the
                    // prediction is deleted.
                    table.ForeignKey(
                        name: "FK_SegmentationPredictionEntity_Predictions_PredictionEntityId",
                        column: x => x.PredictionEntityId,
                        principalTable: "Predictions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every filterable column gets its own single-column, non-unique index. Duplicate
            // values are allowed, so two boxes with the same angle or class name are both stored.
            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BoundingBoxAngle",
                table: "ClassificationPredictionEntity",
                column: "BoundingBoxAngle");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BoundingBoxHeight",
                table: "ClassificationPredictionEntity",
                column: "BoundingBoxHeight");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BoundingBoxWidth",
                table: "ClassificationPredictionEntity",
                column: "BoundingBoxWidth");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BoundingBoxX",
                table: "ClassificationPredictionEntity",
                column: "BoundingBoxX");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_BoundingBoxY",
                table: "ClassificationPredictionEntity",
                column: "BoundingBoxY");

            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_ClassName",
                table: "ClassificationPredictionEntity",
                column: "ClassName");

            // This index is not unique, which is what allows many classification rows per
            // prediction, unlike the segmentation table below.
            migrationBuilder.CreateIndex(
                name: "IX_ClassificationPredictionEntity_PredictionEntityId",
                table: "ClassificationPredictionEntity",
                column: "PredictionEntityId");

            // The Predictions indexes support lookups and sorting by time range, image, task name
            // and task type.
            migrationBuilder.CreateIndex(
                name: "IX_Predictions_EndTime",
                table: "Predictions",
                column: "EndTime");

            migrationBuilder.CreateIndex(
                name: "IX_Predictions_ImageFileName",
                table: "Predictions",
                column: "ImageFileName");

            migrationBuilder.CreateIndex(
                name: "IX_Predictions_StartTime",
                table: "Predictions",
                column: "StartTime");

            migrationBuilder.CreateIndex(
                name: "IX_Predictions_TaskName",
                table: "Predictions",
                column: "TaskName");

            migrationBuilder.CreateIndex(
                name: "IX_Predictions_TaskType",
                table: "Predictions",
                column: "TaskType");

            migrationBuilder.CreateIndex(
                name: "IX_SegmentationPredictionEntity_ImageFileName",
                table: "SegmentationPredictionEntity",
                column: "ImageFileName");

            migrationBuilder.CreateIndex(
                name: "IX_SegmentationPredictionEntity_MaxScore",
                table: "SegmentationPredictionEntity",
                column: "MaxScore");

            // unique: true means a second segmentation row with the same PredictionEntityId fails
            // on insert. For example, inserting two rows for prediction 5 makes the second insert
            // violate the constraint.
            migrationBuilder.CreateIndex(
                name: "IX_SegmentationPredictionEntity_PredictionEntityId",
                table: "SegmentationPredictionEntity",
                column: "PredictionEntityId",
                unique: true);
        }

        /// <summary>
        /// Reverses Up so the database returns to having none of these tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The same null guard as in Up.
            if (migrationBuilder == null)
                throw new ArgumentNullException(nameof(migrationBuilder));

            // The dependent tables are dropped before Predictions, so no table is removed while
            // another still holds a foreign key to it. Their indexes are dropped with them, so no
            // DropIndex calls are needed.
            migrationBuilder.DropTable(
                name: "ClassificationPredictionEntity");

            migrationBuilder.DropTable(
                name: "SegmentationPredictionEntity");

            migrationBuilder.DropTable(
                name: "Predictions");
        }

        /// <summary>
        /// Records the model as it stands once this migration is applied. It is read only as
        /// metadata for comparison and does not run against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Entities are named by type-name strings, not by CLR types, so the snapshot still
            // loads if the classes are renamed or removed later.
            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // ValueGeneratedOnAdd matches the autoincrement column, so the database
                    // assigns Id on insert.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // On SQLite a double maps to REAL and an int to INTEGER, which match the
                    // column types created in Up.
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

                    b.Property<int>("PredictionEntityId")
                        .HasColumnType("INTEGER");

                    // The index list here must match the CreateIndex calls in Up; otherwise the
                    // next migration would add or drop indexes to reconcile them.
                    b.HasKey("Id");

                    b.HasIndex("BoundingBoxAngle");

                    b.HasIndex("BoundingBoxHeight");

                    b.HasIndex("BoundingBoxWidth");

                    b.HasIndex("BoundingBoxX");

                    b.HasIndex("BoundingBoxY");

                    b.HasIndex("ClassName");

                    b.HasIndex("PredictionEntityId");

                    b.ToTable("ClassificationPredictionEntity");
                });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // DateTime values are stored as TEXT because SQLite has no native date type,
                    // so the indexes on StartTime and EndTime order those stored strings.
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

                    b.ToTable("Predictions");
                });

            // Segmentation entity; its unique PredictionEntityId index below models the one-to-one
            // link.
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

                    // IsUnique matches the unique: true flag in Up.
                    b.HasIndex("PredictionEntityId")
                        .IsUnique();

                    b.ToTable("SegmentationPredictionEntity");
                });

            // Relationships are declared in a second pass, after all three entity types exist in
            // the model.
            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ClassificationPredictionEntity", b =>
                {
                    // Many-to-one: the classification's Prediction navigation is paired with the
                    // Classifications collection on PredictionEntity. IsRequired matches the
                    // non-nullable foreign-key column.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", "Prediction")
                        .WithMany("Classifications")
                        .HasForeignKey("PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // One-to-one relationship between a prediction and its segmentation.
            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", b =>
                {
                    // A null navigation name means the segmentation has no property pointing back
                    // to its prediction. HasForeignKey names the dependent type explicitly because
                    // in a one-to-one relationship either side could hold the key, and here the
                    // segmentation table holds it.
                    b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.PredictionEntity", null)
                        .WithOne("Segmentation")
                        .HasForeignKey("Belsarel.VI.App.ModelingTool.Models.Database.SegmentationPredictionEntity", "PredictionEntityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
