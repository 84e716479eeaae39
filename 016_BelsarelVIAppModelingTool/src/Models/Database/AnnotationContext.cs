/*
 * Keeps the annotations of one dataset in an SQLite file named Annotations.belsarel.db inside a
 * given directory, using Entity Framework Core. The constructor that takes a path creates the
 * directory if needed and applies migrations. It does this once per directory in the process, or
 * again whenever the file is missing. OnConfiguring builds the connection string from
 * DatabaseFilePath, so the path must be set before the context first touches the database.
 * OnModelCreating adds indexes over the annotation, segmentation and classification tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Belsarel.VI.App.ModelingTool.Models;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class AnnotationContext : DbContext
    {
        #region Private Constant Field

        /// <summary>
        /// Shared by every AnnotationContext in the process. It lists the directories already
        /// migrated, compared case-insensitively with the current culture, so later contexts for
        /// the same directory skip Migrate.
        /// </summary>
        private static List<string> InitializedDatasets = new List<string>();

        #endregion Private Constant Field

        #region Private Field

        /// <summary>
        /// Directory that holds the database file. It is empty only when the parameterless
        /// constructor was used.
        /// </summary>
        private string AnnotationDirectoryPath;

        #endregion Private Field

        #region Public Properties

        public DbSet<AnnotationEntity> Annotations { get; set; }

        public DbSet<ClassificationAnnotationEntity> ClassificationAnnotations { get; set; }

        /// <summary>
        /// Example: directory "data/ds1" gives "data/ds1/Annotations.belsarel.db".
        /// </summary>
        public string DatabaseFilePath { get => System.IO.Path.Combine(AnnotationDirectoryPath, DatabaseFileName); }

        #endregion Public Properties

        #region Private Properties

        private string DatabaseFileName = "Annotations.belsarel.db";

        #endregion Private Properties

        #region Public Constructors

        public AnnotationContext()
        {
            // With an empty directory, Path.Combine returns just the file name, so SQLite resolves
            // the database relative to the current working directory.
            this.AnnotationDirectoryPath = "";
        }

        public AnnotationContext(string annotationDirectoryPath)
        {
            this.AnnotationDirectoryPath = annotationDirectoryPath ?? throw new ArgumentNullException(nameof(annotationDirectoryPath));

            // initialize database file / table
            if(InitializedDatasets.Any(filePath => filePath.Equals(annotationDirectoryPath, StringComparison.CurrentCultureIgnoreCase) == true) == false ||
               File.Exists(DatabaseFilePath) == false)
            {
                // The directory must exist before Migrate, because SQLite creates the database
                // file but not missing parent folders.
                if(!Directory.Exists(annotationDirectoryPath))
                {
                    Directory.CreateDirectory(annotationDirectoryPath);
                }

                // The directory is recorded before Migrate runs, so a later context for it skips
                // migration as long as the database file exists.
                InitializedDatasets.Add(annotationDirectoryPath);
                // Creates the database file if it is absent and applies any pending migrations to
                // it.
                this.Database.Migrate();
            }
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            if(modelBuilder == null) throw new ArgumentNullException(nameof(modelBuilder));

            base.OnModelCreating(modelBuilder);

            // annotation table
            modelBuilder.Entity<AnnotationEntity>()
                .HasIndex(entity => entity.TaskType);
            modelBuilder.Entity<AnnotationEntity>()
                .HasIndex(entity => entity.TaskName);
            modelBuilder.Entity<AnnotationEntity>()
                .HasIndex(entity => entity.ImageFileName);
            modelBuilder.Entity<AnnotationEntity>()
                .HasIndex(entity => entity.UseTraining);
            modelBuilder.Entity<AnnotationEntity>()
                .HasIndex(entity => new { entity.TaskName, entity.ImageFileName  });

            // segmentation annotation table
            modelBuilder.Entity<SegmentationAnnotationEntity>()
                .HasIndex(entity => entity.ImageFileName);
            modelBuilder.Entity<SegmentationAnnotationEntity>()
                .HasIndex(entity => entity.DetectStatus);

            // classification annotation table
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.BoundingBoxX);
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.BoundingBoxY);
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.BoundingBoxWidth);
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.BoundingBoxHeight);
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.BoundingBoxAngle);
            modelBuilder.Entity<ClassificationAnnotationEntity>()
                .HasIndex(entity => entity.ClassName);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
            // Lazy-loading proxies load the virtual navigation properties on first access.
            // Pooling=False stops connections from being pooled, so the file is released when a
            // connection is disposed.
            optionsBuilder.UseLazyLoadingProxies()
                          .UseSqlite("Data Source=" + DatabaseFilePath + ";Pooling=False");
        }

        #endregion Protected Methods
    }
}
