/*
 * Reads and changes the image rows, image-group rows and image-to-group relation rows of the
 * dataset database through the EF Core ImageContext opened on datasetPath.Location. Every member
 * opens its own short-lived context in a using block and finishes its queries and saves before
 * disposing it, so no tracked entity outlives a call. Results go back to callers as DatabaseImage
 * and DatabaseImageGroup wrappers built from entities. After a rename or a comment change, the
 * edited entity is pushed back into the caller's wrapper through UpdateEntity or
 * UpdateImageGroupEntity. Adding, renaming and removing images serialize on one per-instance lock,
 * while queries, comment updates and group operations take no lock.
 */
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// データベースファイルにアクセスし、データベース上の画像情報に関する処理を行います。
    /// </summary>
    public class ImageDbAccessor
    {
        /// <summary>
        /// Only its Location is used to open each context; the same object is also handed to every
        /// DatabaseImage built here.
        /// </summary>
        private readonly IDatasetPath datasetPath;

        public ImageDbAccessor(IDatasetPath datasetPath)
        {
            // Rejecting null here lets every later member use datasetPath without further checks.
            this.datasetPath = datasetPath ?? throw new ArgumentNullException(nameof(datasetPath));
        }

        /// <summary>
        /// データベース上に登録されている画像の一覧を返します。
        /// </summary>
        public IList<DatabaseImage> Images
        {
            get
            {
                List<DatabaseImage> dbImages = new List<DatabaseImage>();

                // Rows are materialized with ToList and wrapped before the using block disposes
                // the context. Each read queries the database again and returns a new list, which
                // is empty when there are no images.
                using (var context = new ImageContext(datasetPath.Location))
                {
                    var dbImagesInDatabase = context.Images.ToList();
                    foreach (ImageEntity dbImageInDatabase in dbImagesInDatabase)
                    {
                        dbImages.Add(new DatabaseImage(dbImageInDatabase, datasetPath));
                    }
                }

                return dbImages;
            }
        }

        /// <summary>
        /// データベースに画像情報が存在するのかどうか。
        /// </summary>
        public bool HasImages
        {
            get
            {
                using (var context = new ImageContext(datasetPath.Location))
                {
                    // Any runs an existence query in the database instead of loading rows.
                    return context.Images.Any();
                }
            }
        }

        /// <summary>
        /// データベース上に登録されている画像グループの一覧を返します。
        /// </summary>
        public IList<DatabaseImageGroup> ImageGroups
        {
            get
            {
                List<DatabaseImageGroup> dbImageGroups = new List<DatabaseImageGroup>();

                using (var context = new ImageContext(datasetPath.Location))
                {
                    // Same load-then-wrap pattern as Images, but group wrappers are built without
                    // datasetPath.
                    var dbImageGroupsInDatabase = context.ImageGroups.ToList();
                    foreach (ImageGroupEntity dbImageGroupInDatabase in dbImageGroupsInDatabase)
                    {
                        dbImageGroups.Add(new DatabaseImageGroup(dbImageGroupInDatabase));
                    }
                }

                return dbImageGroups;
            }
        }

        /// <summary>
        /// データベースに登録されている画像の数。
        /// </summary>
        public int ImageCount
        {
            get
            {
                using (var context = new ImageContext(datasetPath.Location))
                {
                    // Count is evaluated by the database, so no rows are loaded.
                    return context.Images.Count();
                }
            }
        }

        /// <summary>
        /// 画像データベースファイルのパスを取得します。
        /// </summary>
        public string DatabaseFilePath => ImageContext.GetDatabaseFilePath(datasetPath.Location);

        /// <summary>
        /// データベースが排他制御する際に使うオブジェクト。
        /// </summary>
        private object addRemoveLock = new object();

        /// <summary>
        /// 指定したファイル名が画像として登録されているのかどうかを調べます。
        /// </summary>
        /// <param name="imageFilePath">調べる画像のファイルパス。</param>
        /// <returns>指定したファイル名が画像として登録されているかどうかを表す値。登録されていればtrue、登録されていなければfalse。</returns>
        public bool IsRegisteredImage(string imageFilePath)
        {
            if (imageFilePath == null)
            {
                throw new ArgumentNullException(nameof(imageFilePath));
            }

            // Registration is decided by file stem alone, so the directory and the extension of
            // imageFilePath do not matter.
            string imageFileNameWithoutExtension = Path.GetFileNameWithoutExtension(imageFilePath);
            string filter = imageFileNameWithoutExtension + ".%";

            using (var context = new ImageContext(datasetPath.Location))
            {
                // The LIKE filter "stem.%" narrows rows in the database, and the in-memory compare
                // keeps only rows whose own stem equals the given one, ignoring case. Example: for
                // "D:\in\Img01.png" the filter "Img01.%" can also return "Img01.old.png", whose
                // stem "Img01.old" fails the compare; "img01.bmp" passes. The compare also rejects
                // names matched only because "_" or "%" in the stem act as LIKE wildcards.
                return context.Images
                    .Where(
                        selectedImage =>
                        EF.Functions.Like(selectedImage.FileName, filter)).ToList()
                    .Any(
                        selectedImage =>
                        string.Compare(
                            Path.GetFileNameWithoutExtension(selectedImage.FileName),
                            imageFileNameWithoutExtension,
                            ignoreCase: true,
                            culture: CultureInfo.CurrentCulture) == 0);
            }
        }

        /// <summary>
        /// データベースに画像情報を登録します。
        /// </summary>
        public void AddImage(string imageFileName, string thumbnailFileName, DateTime fileLastWriteTime)
        {
            // An empty name is rejected with ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(imageFileName)) throw new ArgumentNullException(nameof(imageFileName));

            // The lock is an instance field, so it serializes AddImage, RenameImage and
            // RemoveImage on this object only.
            lock (addRemoveLock)
            {
                using (var context = new ImageContext(datasetPath.Location))
                {
                    string stem = Path.GetFileNameWithoutExtension(imageFileName);
                    string filter = stem + ".%";
                    // Same stem lookup as IsRegisteredImage. Adding "a.png" while "A.bmp" is
                    // stored therefore updates that row instead of inserting a second image with
                    // the same stem.
                    var image = context.Images.Where(i => EF.Functions.Like(i.FileName, filter)).ToList()
                        .FirstOrDefault(
                            i =>
                            string.Compare(
                                Path.GetFileNameWithoutExtension(i.FileName),
                                stem,
                                ignoreCase: true,
                                culture: CultureInfo.CurrentCulture) == 0);
                    if (image == null)
                    {
                        // New row: RegistrationTime is the local time of the call, and UpdateTime
                        // is the caller's file write time.
                        image = new ImageEntity
                        {
                            FileName = imageFileName,
                            RegistrationTime = DateTime.Now,
                            UpdateTime = fileLastWriteTime,
                            ThumbnailFileName = thumbnailFileName
                        };
                        context.Images.Add(image);
                    }
                    else
                    {
                        // Existing row: the stored name is overwritten, so its extension and
                        // casing follow the new file, and RegistrationTime is reset to now.
                        image.FileName = imageFileName;
                        image.RegistrationTime = DateTime.Now;
                        image.UpdateTime = fileLastWriteTime;
                        image.ThumbnailFileName = thumbnailFileName;
                        context.Images.Update(image);
                    }

                    // One SaveChanges commits either the insert or the update.
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// データベースの画像情報のファイル名を変更します。
        /// </summary>
        public void RenameImage(DatabaseImage databaseImage, string newFileName)
        {
            if (databaseImage == null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            if (string.IsNullOrEmpty(newFileName))
            {
                throw new ArgumentNullException(nameof(newFileName));
            }

            lock (this.addRemoveLock)
            {
                using (var context = new ImageContext(datasetPath.Location))
                {
                    // The row is looked up by the wrapper's Id. Find yields null when no row has
                    // that Id, and then the assignment below throws.
                    ImageEntity image = (ImageEntity)context.Find(typeof(ImageEntity), databaseImage.Id);
                    image.FileName = newFileName;
                    // The thumbnail name takes the new stem and keeps its old extension: renaming
                    // to "b.png" with thumbnail "a.jpg" stores "b.jpg". Only database values
                    // change here; no file on disk is touched.
                    image.ThumbnailFileName = Path.GetFileNameWithoutExtension(newFileName) + Path.GetExtension(image.ThumbnailFileName);
                    // The wrapper is refreshed before SaveChanges, so it already holds the new
                    // names if the save then fails.
                    databaseImage.UpdateEntity(image);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// データベースから画像情報を削除します。
        /// </summary>
        public void RemoveImage(DatabaseImage databaseImage)
        {
            if (databaseImage == null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            lock (addRemoveLock)
            {
                using (var context = new ImageContext(datasetPath.Location))
                {
                    // Found by Id like RenameImage, then marked deleted and removed by the single
                    // SaveChanges.
                    ImageEntity image = (ImageEntity)context.Find(typeof(ImageEntity), databaseImage.Id);
                    context.Remove(image);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// 指定したファイル名に*を付与した文字列で前方一致検索した画像情報を取得します。
        /// </summary>
        /// <param name="fileName">ファイル名。</param>
        public List<DatabaseImage> FindImagesByFileName(string fileName)
        {
            // Unlike IsRegisteredImage there is no in-memory stem check, so "a" matches both
            // "a.png" and "a.b.png", and "_" or "%" in fileName act as wildcards. A null fileName
            // gives the filter ".%".
            string filter = fileName + ".%";
            using (var context = new ImageContext(datasetPath.Location))
            {
                List<DatabaseImage> databaseImages = new List<DatabaseImage>();
                // The query is deferred and runs when the foreach enumerates it, still inside the
                // context's using block.
                var images = context.Images.Where(selectedImage => EF.Functions.Like(selectedImage.FileName, filter));
                foreach (var image in images)
                {
                    databaseImages.Add(new DatabaseImage(image, datasetPath));
                }

                return databaseImages;
            }
        }

        /// <summary>
        /// 指定したファイル名、グループ名から対象の画像情報を返します。
        /// </summary>
        /// <param name="fileNameFilter">ファイル名。</param>
        /// <param name="groupNameFilter">グループ名。</param>
        /// <param name="fileNameCaseSensitive">ファイル名を大文字小文字を区別するかどうかの真偽値。</param>
        /// <param name="ignoreExtension">拡張子を無視するかどうかの真偽値。</param>
        /// <param name="commentFilter">コメント。</param>
        /// <returns>指定したファイル名、グループ名を持つ画像情報一覧を返します。</returns>
        public List<DatabaseImage> FindImagesByFilter(string fileNameFilter, string commentFilter, string groupNameFilter, bool fileNameCaseSensitive, bool ignoreExtension = true)
        {
            using (var context = new ImageContext(datasetPath.Location))
            {
                // Filters below are appended to one composable query, which runs once when the
                // foreach near the end enumerates it.
                var images = context.Images.AsQueryable();

                if (!string.IsNullOrEmpty(fileNameFilter))
                {
                    if (fileNameCaseSensitive)
                    {
                        // Case-sensitive path: Contains is translated by the database provider.
                        images = images.Where(i => i.FileName.Contains(fileNameFilter));
                    }
                    else
                    {
                        // Case-insensitive path: a "%filter%" LIKE pattern, in which any "%" or
                        // "_" in the filter also acts as a wildcard.
                        images = images.Where(i => EF.Functions.Like(i.FileName, '%' + fileNameFilter + '%'));
                    }
                }

                if (!string.IsNullOrEmpty(commentFilter))
                {
                    // Comment matching always uses the LIKE pattern, with no case-sensitivity
                    // switch.
                    images = images.Where(i => EF.Functions.Like(i.Comment, '%' + commentFilter + '%'));
                }

                // Three group cases: a non-empty name keeps images related to a group with exactly
                // that name, null keeps only images in no group at all, and an empty string
                // applies no group filter.
                if (!string.IsNullOrEmpty(groupNameFilter))
                {
                    var rels = context.ImageGroupRelations.Where(rel => rel.ImageGroupEntity.Name == groupNameFilter);
                    images =
                        images.Where(image => rels.Any(rel => rel.ImageEntityId == image.Id));
                }
                else if (groupNameFilter == null)
                {
                    // Images are kept when no relation row of any group refers to their Id.
                    var rels = context.ImageGroupRelations;
                    images =
                        images.Where(image => rels.Any(rel => rel.ImageEntityId == image.Id) == false);
                }

                // When ignoreExtension is set, the database result is re-checked in memory against
                // the stem only. Example: filter "png" matches "cat.png" in the database, but the
                // stem "cat" lacks "png", so that row is dropped.
                if (ignoreExtension)
                {
                    if (!string.IsNullOrEmpty(fileNameFilter))
                    {
                        // Ordinal or OrdinalIgnoreCase follows the same case flag as the
                        // database-side filter.
                        var comparison = fileNameCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                        // AsEnumerable moves evaluation into memory. Wrapping it again with
                        // AsQueryable only keeps the variable's type, so the rows are read when
                        // enumerated below, inside the context.
                        images = images.AsEnumerable()
                            .Where(dbImage => Path
                                .GetFileNameWithoutExtension(dbImage.FileName)
                                .Contains(fileNameFilter, comparison))
                            .AsQueryable();
                    }
                }

                List<DatabaseImage> databaseImages = new List<DatabaseImage>();
                // Enumerating here executes the whole composed query.
                foreach(var image in images)
                {
                    databaseImages.Add(new DatabaseImage(image, datasetPath));
                }

                return databaseImages;
            }
        }

        /// <summary>
        /// 指定した画像情報のコメントを変更します。
        /// </summary>
        /// <param name="databaseImages">画像情報。</param>
        /// <param name="comment">コメント。</param>
        public void UpdateImagesComment(IReadOnlyList<DatabaseImage> databaseImages, string comment)
        {
            if (databaseImages == null)
            {
                throw new ArgumentNullException(nameof(databaseImages));
            }

            // One context serves the whole list, and the single SaveChanges after the loop commits
            // every comment change together. An empty list saves nothing.
            using (var context = new ImageContext(datasetPath.Location))
            {
                LogManager.Logger.Information("BeginSaveChanges");
                foreach (var databaseImage in databaseImages)
                {
                    // Find returns the already-tracked instance for a repeated Id, so duplicates
                    // in the list update the same row.
                    var dbImage = context.Images.Find(databaseImage.Id);
                    dbImage.Comment = comment;
                    // Each wrapper receives the entity carrying the new comment before the save
                    // happens.
                    databaseImage.UpdateEntity(dbImage);
                }

                LogManager.Logger.Information("EndUpdateComment");
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 指定した画像グループ名が登録されているかどうかを確認します。
        /// </summary>
        /// <param name="name">画像グループ名。</param>
        public bool IsRegisteredImageGroup(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            using (var context = new ImageContext(datasetPath.Location))
            {
                // Exact name equality, evaluated by the database.
                return context.ImageGroups.Any(group => group.Name == name);
            }
        }

        /// <summary>
        /// 画像グループをデータベースに追加します。
        /// </summary>
        /// <param name="name">画像グループ名。</param>
        public void AddImageGroup(string name)
        {
            using (var context = new ImageContext(datasetPath.Location))
            {
                // The name is stored as given, without a check against existing group names.
                context.ImageGroups.Add(new ImageGroupEntity { Name = name });
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 指定した画像グループ名に変更します。
        /// </summary>
        /// <param name="databaseImageGroup">元の画像グループ。</param>
        /// <param name="name">新しい名前。</param>
        public void RenameImageGroup(DatabaseImageGroup databaseImageGroup, string name)
        {
            if (databaseImageGroup == null)
            {
                throw new ArgumentNullException(nameof(databaseImageGroup));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            using (var context = new ImageContext(datasetPath.Location))
            {
                // Found by the wrapper's Id; no matching row yields null, which makes the
                // assignment below throw.
                ImageGroupEntity selectedImageGroup = (ImageGroupEntity)context.Find(typeof(ImageGroupEntity), databaseImageGroup.Id);

                ImageGroupEntity databaseSelectedImageGroup = selectedImageGroup;
                databaseSelectedImageGroup.Name = name;
                // The wrapper is updated before SaveChanges, as in RenameImage.
                databaseImageGroup.UpdateImageGroupEntity(databaseSelectedImageGroup);

                context.SaveChanges();
            }
        }

        /// <summary>
        /// 指定した画像グループをデータベースから削除します。
        /// </summary>
        /// <param name="databaseImageGroup">削除する画像グループ。</param>
        public void RemoveImageGroup(DatabaseImageGroup databaseImageGroup)
        {
            if (databaseImageGroup == null)
            {
                throw new ArgumentNullException(nameof(databaseImageGroup));
            }

            using (var context = new ImageContext(datasetPath.Location))
            {
                // Found by Id, marked deleted and removed by SaveChanges.
                ImageGroupEntity group = (ImageGroupEntity)context.Find(typeof(ImageGroupEntity), databaseImageGroup.Id);
                context.Remove(group);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 指定した画像情報がグループに登録されているかどうかを返します。
        /// </summary>
        /// <param name="databaseImageGroup">画像グループ。</param>
        /// <param name="databaseImages">画像情報。</param>
        /// <returns>指定した画像情報がグループに登録されていればtrue、1つも登録されていなければfalse、一部登録されていれば、null。</returns>
        public bool? ContainsImagesInImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            if (databaseImageGroup == null)
            {
                throw new ArgumentNullException(nameof(databaseImageGroup));
            }

            if (databaseImages == null)
            {
                throw new ArgumentNullException(nameof(databaseImages));
            }

            // idList is a deferred Select. It is translated into the query's Contains test, and
            // Count below enumerates it again over the caller's list.
            var idList = databaseImages.Select(databaseImage => databaseImage.Id);

            using (var context = new ImageContext(datasetPath.Location))
            {
                // Counts relation rows linking this group to the listed images. Example with 3
                // images: 0 rows gives false, 3 gives true, 1 gives null. An empty list gives 0,
                // so false. A list naming one grouped image twice gives 1 against 2, so null.
                var containsImageCount =
                    context.ImageGroupRelations.Where(
                        rel =>
                        rel.ImageGroupEntityId == databaseImageGroup.Id
                        && idList.Contains(rel.ImageEntityId)).Count();

                if (containsImageCount == 0)
                {
                    return false;
                }
                else if(containsImageCount == idList.Count())
                {
                    return true;
                }
                
                return null;
            }
        }

        /// <summary>
        /// 指定した画像情報を画像グループに追加します。
        /// </summary>
        /// <param name="databaseImageGroup">画像グループ。</param>
        /// <param name="databaseImages">画像情報。</param>
        public void AddImagesToImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            if (databaseImageGroup == null)
            {
                throw new ArgumentNullException(nameof(databaseImageGroup));
            }

            if (databaseImages == null)
            {
                throw new ArgumentNullException(nameof(databaseImages));
            }

            using (var context = new ImageContext(datasetPath.Location))
            {
                var idList = databaseImages.Select(databaseImage => databaseImage.Id);

                // Selects listed images that have no relation row with this group yet and projects
                // one new relation per image. Already-linked images are skipped, and Ids with no
                // image row are never selected.
                var groupContainsGroupids =
                    context
                    .Images
                    .Where(image => idList.Contains(image.Id))
                    .Where(
                        image =>
                        context
                        .ImageGroupRelations
                        .Any(rel => rel.ImageEntityId == image.Id && rel.ImageGroupEntityId == databaseImageGroup.Id) == false)
                    .Select(
                        image =>
                        new ImageGroupRelationEntity
                        {
                            ImageEntityId = image.Id,
                            ImageGroupEntityId = databaseImageGroup.Id
                        })
                    .ToList();

                // The projected relations are untracked until AddRange, and one SaveChanges
                // inserts them all.
                context.ImageGroupRelations.AddRange(groupContainsGroupids);

                context.SaveChanges();
            }
        }

        /// <summary>
        /// 指定した画像情報を画像グループから外します。
        /// </summary>
        /// <param name="databaseImageGroup">画像グループ。</param>
        /// <param name="databaseImages">画像情報。</param>
        public void RemoveImagesInImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            if (databaseImageGroup == null)
            {
                throw new ArgumentNullException(nameof(databaseImageGroup));
            }

            if (databaseImages == null)
            {
                throw new ArgumentNullException(nameof(databaseImages));
            }

            using (var context = new ImageContext(datasetPath.Location))
            {
                var idList = databaseImages.Select(databaseImage => databaseImage.Id);

                // Only relation rows of this group whose image is in the list are selected, so
                // listed images not in the group are unaffected.
                var groupContainsGroupids =
                    context
                    .ImageGroupRelations
                    .Where(
                        rel =>
                        rel.ImageGroupEntityId == databaseImageGroup.Id
                        && idList.Contains(rel.ImageEntityId));

                // RemoveRange enumerates the query, loading and tracking those rows, and marks
                // them deleted for the single SaveChanges.
                context.ImageGroupRelations.RemoveRange(groupContainsGroupids);

                context.SaveChanges();
            }
        }
    }
}
