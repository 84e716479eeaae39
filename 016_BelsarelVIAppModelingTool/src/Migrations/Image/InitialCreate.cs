/*
 * Builds and removes the SQLite schema of a dataset's images database. Up creates the Images and
 * ImageGroups tables first and the link table after them, because the link table's foreign keys
 * point into both. The indexes are added once all three tables exist. Down drops the tables in the
 * reverse dependency order. BuildTargetModel records the model as it stands after this migration,
 * which is the same model the snapshot holds.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Belsarel.VI.App.ModelingTool.Models.Database;

namespace Belsarel.VI.App.ModelingTool.Migrations.Image
{
    /// <summary>
    /// Creates the images database of a dataset: images, image groups and the links between them,
    /// with the keys and indexes ImageContext.OnModelCreating declares.
    /// </summary>
    [DbContext(typeof(ImageContext))]
    [Migration("20200404073600_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // An argument check done before any table is created, so a null builder leaves the
            // schema untouched.
            if (migrationBuilder == null)
            {
                throw new System.ArgumentNullException("migrationBuilder");
            }

            // Comment and FileName are NOT NULL, so inserting an image with either one null fails.
            // Only ThumbnailFileName accepts null.
            migrationBuilder.CreateTable(
                name: "Images",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RegistrationTime = table.Column<DateTime>(nullable: false),
                    UpdateTime = table.Column<DateTime>(nullable: false),
                    FileName = table.Column<string>(nullable: false),
                    Comment = table.Column<string>(nullable: false),
                    ThumbnailFileName = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Id is the key, with values given by SQLite autoincrement.
                    table.PrimaryKey("PK_Images", x => x.Id);
                });

            // Each group is a name with an autoincrement Id.
            migrationBuilder.CreateTable(
                name: "ImageGroups",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImageGroups", x => x.Id);
                });

            // Removing an image or a group removes its links through the cascades.
            migrationBuilder.CreateTable(
                name: "ImageGroupRelations",
                columns: table => new
                {
                    ImageEntityId = table.Column<int>(nullable: false),
                    ImageGroupEntityId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows only one row per image and group pair, so linking
                    // an image to the same group twice is rejected.
                    table.PrimaryKey("PK_ImageGroupRelations", x => new { x.ImageEntityId, x.ImageGroupEntityId });
                    // Deleting an image row deletes all of its link rows.
                    table.ForeignKey(
                        name: "FK_ImageGroupRelations_Images_ImageEntityId",
                        column: x => x.ImageEntityId,
                        principalTable: "Images",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a group row deletes its link rows but leaves the images in place.
                    table.ForeignKey(
                        name: "FK_ImageGroupRelations_ImageGroups_ImageGroupEntityId",
                        column: x => x.ImageGroupEntityId,
                        principalTable: "ImageGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // None of these indexes sets unique, so two images can share a file name, comment or
            // times.
            migrationBuilder.CreateIndex(
                name: "IX_Images_Comment",
                table: "Images",
                column: "Comment");

            migrationBuilder.CreateIndex(
                name: "IX_Images_FileName",
                table: "Images",
                column: "FileName");

            migrationBuilder.CreateIndex(
                name: "IX_Images_RegistrationTime",
                table: "Images",
                column: "RegistrationTime");

            migrationBuilder.CreateIndex(
                name: "IX_Images_ThumbnailFileName",
                table: "Images",
                column: "ThumbnailFileName");

            migrationBuilder.CreateIndex(
                name: "IX_Images_UpdateTime",
                table: "Images",
                column: "UpdateTime");

            // A non-unique index, so two groups can have the same name.
            migrationBuilder.CreateIndex(
                name: "IX_ImageGroups_Name",
                table: "ImageGroups",
                column: "Name");

            // Needed for lookups by group alone, because the primary key's first column is
            // ImageEntityId.
            migrationBuilder.CreateIndex(
                name: "IX_ImageGroupRelations_ImageGroupEntityId",
                table: "ImageGroupRelations",
                column: "ImageGroupEntityId");

            // Covers the same two columns, in the same order, as the primary key.
            migrationBuilder.CreateIndex(
                name: "IX_ImageGroupRelations_ImageEntityId_ImageGroupEntityId",
                table: "ImageGroupRelations",
                columns: new[] { "ImageEntityId", "ImageGroupEntityId" });
        }

        /// <summary>
        /// Drops everything Up created. The indexes go with their tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new System.ArgumentNullException("migrationBuilder");
            }

            // The link table goes first, so no foreign key points at the tables dropped after it.
            migrationBuilder.DropTable(
                name: "ImageGroupRelations");

            // With the link table dropped, no foreign key refers to ImageGroups or Images, so
            // their order here does not matter.
            migrationBuilder.DropTable(
                name: "ImageGroups");

            migrationBuilder.DropTable(
                name: "Images");
        }

        /// <summary>
        /// EF reads this model as the schema after Up. It matches ImageContextModelSnapshot, so the
        /// next migration starts from the same state.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.15");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ImageEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("Comment")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("FileName")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<DateTime>("RegistrationTime")
                    .HasColumnType("TEXT");

                // Nullable here as well, matching the nullable column Up creates.
                b.Property<string>("ThumbnailFileName")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("UpdateTime")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("Comment");

                b.HasIndex("FileName");

                b.HasIndex("RegistrationTime");

                b.HasIndex("ThumbnailFileName");

                b.HasIndex("UpdateTime");

                b.ToTable("Images");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ImageGroupEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("Name");

                b.ToTable("ImageGroups");
            });

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ImageGroupRelationEntity", b =>
            {
                b.Property<int>("ImageEntityId")
                    .HasColumnType("INTEGER");

                b.Property<int>("ImageGroupEntityId")
                    .HasColumnType("INTEGER");

                b.HasKey("ImageEntityId", "ImageGroupEntityId");

                b.HasIndex("ImageGroupEntityId");

                b.HasIndex("ImageEntityId", "ImageGroupEntityId");

                b.ToTable("ImageGroupRelations");
            });

            // The two cascading required relationships behind the foreign keys Up creates on the
            // link table.
            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ImageGroupRelationEntity", b =>
            {
                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.ImageEntity", "ImageEntity")
                    .WithMany()
                    .HasForeignKey("ImageEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("Belsarel.VI.App.ModelingTool.Models.Database.ImageGroupEntity", "ImageGroupEntity")
                    .WithMany()
                    .HasForeignKey("ImageGroupEntityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ImageEntity");

                b.Navigation("ImageGroupEntity");
            });
        }
    }
}
