/*
 * Opens a SQLite prediction database stored as a fixed file name inside a caller-chosen directory,
 * and maps the prediction tables with their indexes. The path constructor keeps a process-wide
 * static list of directories it has already handled, so migrations run once per directory per
 * process, or again whenever the database file has gone missing. OnConfiguring reads
 * DatabaseFilePath when the context is first used, so the directory field must be set before any
 * query or migration. Lazy-loading proxies let PredictionEntity's virtual navigation properties
 * load child rows on first access.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{

    // Entity Framework 数据库模型

    public class PredictionContext : DbContext
    {
        private string PredictionDirectoryPath;

        private string DatabaseFileName = "Predictions.belsarel.db";

        //// 数据表

        public DbSet<PredictionEntity> Predictions { get; set; }

        /// <summary>
        /// Built on each read from the two fields, so the database always sits in
        /// PredictionDirectoryPath under the fixed file name.
        /// </summary>
        public string DatabaseFilePath => Path.Combine(PredictionDirectoryPath, DatabaseFileName);

        /// <summary>
        /// Leaves the directory empty and runs no migration, so this context only works on a
        /// database that already exists.
        /// </summary>
        public PredictionContext() : base()
        {
            PredictionDirectoryPath = "";
        }

        public PredictionContext(string predictionDirectoryPath) : base()
        {
            PredictionDirectoryPath = predictionDirectoryPath ?? throw new ArgumentNullException(nameof(predictionDirectoryPath));

            // The match ignores case using the current culture, so "C:\Data" and "c:\data" count
            // as one directory and migrate only once.
            var initializeRequired = !PredictionContext.InitializedDatasets.Any(filePath => filePath.Equals(predictionDirectoryPath, StringComparison.CurrentCultureIgnoreCase));
            var fileExists = File.Exists(DatabaseFilePath);
            // Migrates when this directory has not been seen in the process, or when its file was
            // deleted after an earlier check.
            if (initializeRequired || !fileExists)
            {
                // The directory is created before Migrate because SQLite can create the database
                // file but not its missing parent folders.
                if (!Directory.Exists(predictionDirectoryPath))
                { Directory.CreateDirectory(predictionDirectoryPath); }
                // The path is recorded before Migrate runs, so if migration throws, later contexts
                // still retry only when the file is missing.
                PredictionContext.InitializedDatasets.Add(predictionDirectoryPath);

                Database.Migrate();
            }
        }
        
        /// <summary>
        /// Static, so it is shared by every instance and lives as long as the process.
        /// </summary>
        static List<string> InitializedDatasets = new List<string>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            if (modelBuilder == null)
            { throw new ArgumentNullException(nameof(modelBuilder)); }
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => entity.TaskType);
            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => entity.TaskName);
            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => entity.ImageFileName);
            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => entity.StartTime);
            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => entity.EndTime);
            modelBuilder.Entity<PredictionEntity>()
                .HasIndex(entity => new { entity.TaskName, entity.ImageFileName });

            modelBuilder.Entity<SegmentationPredictionEntity>()
                .HasIndex(entity => entity.MaxScore);
            modelBuilder.Entity<SegmentationPredictionEntity>()
                .HasIndex(entity => entity.ImageFileName);

            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BoundingBoxX);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BoundingBoxY);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BoundingBoxWidth);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BoundingBoxHeight);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BoundingBoxAngle);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BestClassName);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.BestScore);
            modelBuilder.Entity<ClassificationPredictionEntity>()
                .HasIndex(entity => entity.ClassScoresJson);

            modelBuilder.Entity<TextDetectionPredictionEntity>()
                .HasIndex(entity => entity.ImageHash);
            modelBuilder.Entity<TextDetectionPredictionEntity>()
                .HasIndex(entity => entity.MaskImageHash);
            modelBuilder.Entity<TextDetectionPredictionEntity>()
                .HasIndex(entity => entity.TaskSettingsJson);
            modelBuilder.Entity<TextDetectionPredictionEntity>()
                .HasIndex(entity => entity.ResultJson);
            modelBuilder.Entity<TextDetectionPredictionEntity>()
                .HasIndex(entity => entity.TargetROIsJson);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);

            // Pooling=False closes the SQLite connection fully after each use, so the file is not
            // held open between operations.
            optionsBuilder.UseLazyLoadingProxies().UseSqlite($"Data Source={DatabaseFilePath};Pooling=False");
        }
    }
}
