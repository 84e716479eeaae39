/*
 * Holds Entity Framework Core's record of the current ImageContext model. When a new migration is
 * added, EF compares the model against this snapshot to decide what to change. It describes three
 * tables: images, image groups, and a link table joining them. The model it records matches the
 * target model of InitialCreate.
 */
using System;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Belsarel.VI.App.ModelingTool.Migrations.Image
{
    [DbContext(typeof(ImageContext))]
    partial class ImageContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The EF Core tools version that produced the snapshot.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.15");

            modelBuilder.Entity("Belsarel.VI.App.ModelingTool.Models.Database.ImageEntity", b =>
            {
                // The key is generated by the database when a row is added; the INTEGER column
                // type is SQLite's.
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("Comment")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("FileName")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // DateTime values are kept in SQLite as TEXT columns.
                b.Property<DateTime>("RegistrationTime")
                    .HasColumnType("TEXT");

                // Not marked IsRequired, unlike Comment and FileName, so an image can be stored
                // without a thumbnail name.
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

                // The composite key allows only one link row for each image and group pair.
                b.HasKey("ImageEntityId", "ImageGroupEntityId");

                // The key leads with ImageEntityId, so this index is what serves lookups by group
                // alone.
                b.HasIndex("ImageGroupEntityId");

                b.HasIndex("ImageEntityId", "ImageGroupEntityId");

                b.ToTable("ImageGroupRelations");
            });

            // A second block for the same entity that adds its two relationships. On deletion,
            // removing an image or a group cascades to its link rows.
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

                // Navigation properties from a link row to its image and to its group.
                b.Navigation("ImageEntity");

                b.Navigation("ImageGroupEntity");
            });
#pragma warning restore 612, 618
        }
    }
}
