/*
 * Keeps a dataset's image records, image groups and image-to-group links in an SQLite file named
 * Images.belsarel.db inside the dataset directory, using Entity Framework Core. The constructor
 * that takes a path applies migrations once per directory in the process, or again when the file
 * is missing. Unlike AnnotationContext, it does not create the directory, so the directory must
 * already exist. Images and groups are linked many-to-many through ImageGroupRelationEntity, whose
 * key is the pair of ids. GetDatabaseFilePath gives callers the same file path without building a
 * context.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class ImageContext : DbContext
    {
        /// <summary>
        /// Used both by the instance property and by the static helper, so both always name the
        /// same file.
        /// </summary>
        private const string DatabaseFileName = "Images.belsarel.db";

        #region Private Constant Field

        /// <summary>
        /// Kept apart from AnnotationContext's list, so migrating one database does not mark the
        /// other as done.
        /// </summary>
        private static List<string> InitializedDatasets = new List<string>();

        #endregion Private Constant Field

        #region Private Field

        private string DatasetDirectoryPath;

        #endregion Private Field

        #region Public Properties

        public DbSet<ImageEntity> Images { get; set; }

        public DbSet<ImageGroupEntity> ImageGroups { get; set; }
        public DbSet<ImageGroupRelationEntity> ImageGroupRelations { get; set; }

        public string DatabaseFilePath { get => System.IO.Path.Combine(DatasetDirectoryPath, DatabaseFileName); }

        #endregion Public Properties

        public ImageContext()
        {
            this.DatasetDirectoryPath = "";
        }

        public ImageContext(string datasetDirectoryPath)
        {
            // Throws ArgumentNullException on null. An empty string makes the database file
            // resolve relative to the working directory.
            this.DatasetDirectoryPath = datasetDirectoryPath ?? throw new ArgumentNullException(nameof(datasetDirectoryPath));

            // initialize database file / table
            if(InitializedDatasets.Any(filePath => filePath.Equals(datasetDirectoryPath, StringComparison.CurrentCultureIgnoreCase) == true) == false ||
               File.Exists(DatabaseFilePath) == false)
            {
                // Recorded before Migrate, so a failed migration is retried only if the database
                // file is missing.
                InitializedDatasets.Add(datasetDirectoryPath);
                this.Database.Migrate();
            }
        }

        /// <summary>
        /// For example, "data/ds1" gives "data/ds1/Images.belsarel.db", the same as
        /// DatabaseFilePath on a context built with that path.
        /// </summary>
        public static string GetDatabaseFilePath(string datasetDirectoryPath) => System.IO.Path.Combine(datasetDirectoryPath, DatabaseFileName);
        
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            if(modelBuilder == null) throw new ArgumentNullException(nameof(modelBuilder));

            base.OnModelCreating(modelBuilder);

            // key composit index
            modelBuilder.Entity<ImageGroupRelationEntity>()
                .HasKey(rel => new { rel.ImageEntityId, rel.ImageGroupEntityId });
            // With the composite key above, a given image and group can be linked at most once,
            // and relation rows have no separate Id.
            modelBuilder.Entity<ImageGroupRelationEntity>()
                .HasIndex(rel => new { rel.ImageEntityId, rel.ImageGroupEntityId });
            
            // images
            modelBuilder.Entity<ImageEntity>()
                .HasIndex(entity => entity.RegistrationTime);
            // Indexes on the image time, name, comment and thumbnail columns back filtering and
            // sorting by those columns.
            modelBuilder.Entity<ImageEntity>()
                .HasIndex(entity => entity.UpdateTime);
            modelBuilder.Entity<ImageEntity>()
                .HasIndex(entity => entity.FileName);
            modelBuilder.Entity<ImageEntity>()
                .HasIndex(entity => entity.Comment);
            modelBuilder.Entity<ImageEntity>()
                .HasIndex(entity => entity.ThumbnailFileName);

            // image group
            modelBuilder.Entity<ImageGroupEntity>()
                .HasIndex(entity => entity.Name);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
            // Lazy proxies load the virtual navigations of relation rows. Pooling=False releases
            // the file when each connection is disposed.
            optionsBuilder.UseLazyLoadingProxies()
                          .UseSqlite("Data Source=" + DatabaseFilePath + ";Pooling=False");
        }
    }
}
