/*
 * Downloads an application package archive from a local directory or an HTTP location, extracts it
 * after checking an embedded JSON descriptor, and can build such an archive. Downloads resume
 * after a failed attempt: HTTP sources use byte-range requests, and progress-event handlers decide
 * whether a failed attempt is retried. An empty dot-prefixed file beside the download marks it as
 * in progress, so a file counts as complete only when its size matches and that file is gone.
 * Extraction writes an empty marker into the target directory, and GetInstalledVersion reads the
 * version from the name of a directory holding that marker.
 */
using Ionic.Zip;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Package {
	public class AppPackageInstaller : IAppPackageInstaller {
		/// <summary>
		/// 1,048,576 bytes per read for both source kinds, so each progress event follows at most
		/// one such buffer.
		/// </summary>
		private const int CHUNK_SIZE = 1 * 1024 * 1024;
		/// <summary>
		/// ArchiveAsync encrypts with this value and ExtractAsync decrypts with it, so the two must
		/// stay identical.
		/// </summary>
		private const string AES_PASSWORD = @"<package-password>";
		/// <summary>
		/// The descriptor entry is written first by ArchiveAsync and compared against the expected
		/// package by ExtractAsync; IsInstalled looks for a file of this name.
		/// </summary>
		private const string APPACKAGE_FILE_NAME = ".mapack.json";
		/// <summary>
		/// Written only after a successful ExtractAll; GetInstalledVersion ignores directories
		/// without it.
		/// </summary>
		private const string EXTRACTED_FILE_NAME = ".mapack.extacted";




		public event EventHandler<PackageInstallationEventArgs> DownloadPackageStarted;
		/// <summary>
		/// Raised once per chunk, and once per failed attempt with the error flag set; a handler
		/// can set RetryOnError on those args to make DownloadAsync try again.
		/// </summary>
		public event EventHandler<DownloadPackageProgressChangedEventArgs> DownloadPackageProgressChanged;
		public event EventHandler<PackageInstallationEventArgs> DownloadPackageCompleted;
		public event EventHandler<PackageInstallationEventArgs> ExtractPackageStarted;
		public event EventHandler<ExtractPackageProgressChangedEventArgs> ExtractPackageProgressChanged;
		public event EventHandler<ExtractPackageCompletedEventArgs> ExtractPackageCompleted;




		/// <summary>
		/// Compares the existing file at dstDirPath plus appPackage.FileName with the source size.
		/// That size is the file length for a local repository and the Content-Length header for a
		/// remote one. Any exception, such as a missing source or a failing status, is logged and
		/// yields false. A missing Content-Length makes totalSize null, and the comparison is then
		/// false.
		/// </summary>
		public virtual async Task<bool> IsDownloadedAsync(IAppPackage appPackage, string repository, string srcFileName, string dstDirPath) {
			try {
				string dstFilePath = Path.Combine(dstDirPath, appPackage.FileName);
				if (Directory.Exists(repository)) {
					// ローカルリポジトリから取得
					using (FileStream srcFStream = new FileStream(Path.Combine(repository, srcFileName), FileMode.Open, FileAccess.Read)) {
						if (File.Exists(dstFilePath) && new FileInfo(dstFilePath).Length == srcFStream.Length) {
							return true;
						}
					}
				}
				else {
					// リモートリポジトリから取得
					Uri uri = new Uri(new Uri(repository), srcFileName);
					using (HttpClient httpClient = new HttpClient()) {
						// ResponseHeadersRead returns once headers arrive, so only the size is
						// learned and the body is not transferred.
						HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
						response.EnsureSuccessStatusCode();

						long? totalSize = response.Content.Headers.ContentLength;
						if (File.Exists(dstFilePath) && new FileInfo(dstFilePath).Length == totalSize) {
							return true;
						}
					}
				}
			}
			catch (Exception ex) {
				LogManager.Logger.Error("ダウンロード状況取得異常。", ex);
			}

			return false;
		}

		/// <summary>
		/// A local repository answers by file existence and a remote one by whether a GET returns a
		/// success status; remote errors are logged and give false.
		/// </summary>
		public virtual async Task<bool> IsDownloadableAsync(IAppPackage appPackage, string repository, string srcFileName) {
			if (repository == null) {
				throw new ArgumentNullException(nameof(repository));
			}
			if (srcFileName == null) {
				throw new ArgumentNullException(nameof(srcFileName));
			}

			bool isDownloadble = false;
			// Task.Run unwraps the async lambda's task, so the await finishes only after
			// isDownloadble has been assigned.
			await Task.Run(async () => {
				if (Directory.Exists(repository)) {
					// ローカルリポジトリから取得
					isDownloadble = File.Exists(Path.Combine(repository, srcFileName));
				}
				else {
					// リモートリポジトリから取得
					try {
						Uri uri = new Uri(new Uri(repository), srcFileName);
						using (HttpClient httpClient = new HttpClient()) {
							HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
							isDownloadble = response.IsSuccessStatusCode;
						}
					}
					catch (Exception ex) {
						LogManager.Logger.Error("パッケージダウンロード可否取得異常。", ex);
					}
				}
			}).ConfigureAwait(false);

			return isDownloadble;
		}

		public virtual async Task DownloadAsync(IAppPackage appPackage, string repository, string srcFileName, string dstDirPath, CancellationToken token) {
			if (appPackage == null) {
				throw new ArgumentNullException(nameof(appPackage));
			}
			if (repository == null) {
				throw new ArgumentNullException(nameof(repository));
			}
			if (srcFileName == null) {
				throw new ArgumentNullException(nameof(srcFileName));
			}
			if (dstDirPath == null) {
				throw new ArgumentNullException(nameof(dstDirPath));
			}

			LogManager.Logger.Information($"パッケージダウンロード開始。Package={appPackage.Name}");
			this.OnDownloadPackageStarted(new PackageInstallationEventArgs(appPackage));

			await Task.Run(async () => {
				if (!Directory.Exists(dstDirPath)) {
					Directory.CreateDirectory(dstDirPath);
				}

				string downloadFilePath = Path.Combine(dstDirPath, appPackage.FileName);
				// Data goes straight into downloadFilePath; this dot-prefixed sibling stays empty
				// and only flags an unfinished transfer.
				string tempDownloadFilePath = Path.Combine(dstDirPath, @"." + appPackage.FileName);
				bool retryOnError = false;

				try {
					long totalRead = 0;
					long? totalSize = 0;
					// Cleared once a server omits Accept-Ranges; after that, failures are no
					// longer offered to handlers as retryable.
					bool retryable = true;
					// Each pass is one attempt, and totalRead carries over so a retried pass
					// resumes where the failed one stopped.
					do {
						try {
							if (Directory.Exists(repository)) {
								// ローカルリポジトリから取得
								byte[] buffer = new byte[CHUNK_SIZE];

								using (FileStream srcFStream = new FileStream(Path.Combine(repository, srcFileName), FileMode.Open, FileAccess.Read)) {
									totalSize = srcFStream.Length;

									// ダウンロード完了
									if (File.Exists(downloadFilePath) && new FileInfo(downloadFilePath).Length == totalSize && !File.Exists(tempDownloadFilePath)) {
										LogManager.Logger.Information($"ダウンロード済みファイル。Path={downloadFilePath}");
										return;
									}

									// 前回のダウンロードが途中終了、且つ前回ダウンロードデータチャンクが非対応チャンクサイズの場合、ダウンロードファイル削除(処理無駄)
									if (File.Exists(downloadFilePath) && new FileInfo(downloadFilePath).Length != totalRead) {
										File.Delete(downloadFilePath);
										totalRead = 0;
									}

									// ダウンロードファイル
									if (!File.Exists(tempDownloadFilePath)) {
										// Created before any data is written, so an interrupted
										// run leaves it and the size check above will not take a
										// partial file as finished.
										File.WriteAllText(tempDownloadFilePath, "");
									}

									srcFStream.Position = totalRead;
									using (FileStream dstFStream = new FileStream(downloadFilePath, FileMode.OpenOrCreate, FileAccess.Write)) {
										dstFStream.Position = totalRead;
										int read = 0;
										while ((read = srcFStream.Read(buffer, 0, buffer.Length)) > 0) {
											// Cancellation surfaces as OperationCanceledException,
											// which the inner catch rethrows and the outer catch
											// answers by deleting the partial file.
											token.ThrowIfCancellationRequested();

											dstFStream.Write(buffer, 0, read);
											totalRead += read;

											this.OnDownloadPackageProgressChanged(new DownloadPackageProgressChangedEventArgs(appPackage.Name, totalRead, totalSize, false));

											// デバッグ動作確認用
											System.Threading.Thread.Sleep(1);
										}
									}
								}
							}
							else {
								// リモートリポジトリから取得
								Uri uri = new Uri(new Uri(repository), srcFileName);
								using (HttpClient httpClient = new HttpClient()) {
									using (HttpRequestMessage request = new HttpRequestMessage {
										RequestUri = uri,
										Method = HttpMethod.Get,
									}) {
										// 前回のダウンロードが途中終了、且つ前回ダウンロードデータチャンクが非対応チャンクサイズの場合、ダウンロードファイル削除(処理無駄)
										if (File.Exists(downloadFilePath) && new FileInfo(downloadFilePath).Length != totalRead) {
											File.Delete(downloadFilePath);
											totalRead = 0;
										}

										// ダウンロードバイト範囲指示
										request.Headers.Add(@"x-ms-version", @"2019-07-07");
										// Open-ended range from the current offset, e.g.
										// "bytes=3145728-".
										request.Headers.Range = new RangeHeaderValue(totalRead, null);

										// ダウンロードレスポンス取得
										HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
										response.EnsureSuccessStatusCode();

										// ダウンロードバイトデータ件数取得
										if (response.StatusCode != System.Net.HttpStatusCode.PartialContent) {
											totalRead = 0;
										}
										// Without Accept-Ranges the content length is taken as the
										// whole size. Otherwise it is the remainder, e.g. offset
										// 2,097,152 plus Content-Length 3,000,000 gives 5,097,152.
										if (response.Headers.AcceptRanges.Count == 0) {
											// Rageリクエスト非対応(同じReageリクエストでTRUE/FALSEが返されることがある)
											retryable = false;
											totalSize = response.Content.Headers.ContentLength;
										}
										else {
											totalSize = totalRead + response.Content.Headers.ContentLength;
										}

										// ダウンロード完了
										if (File.Exists(downloadFilePath) && new FileInfo(downloadFilePath).Length == totalSize && !File.Exists(tempDownloadFilePath)) {
											LogManager.Logger.Information($"ダウンロード済みファイル。Path={downloadFilePath}");
											return;
										}

										// ダウンロードファイル
										if (!File.Exists(tempDownloadFilePath)) {
											File.WriteAllText(tempDownloadFilePath, "");
										}

										// ダウンロードレスポンスストリーム取得
										using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false)) {
											// ダウンロードビット同期ストリーム
											using (FileStream fstream = new FileStream(downloadFilePath, FileMode.OpenOrCreate, FileAccess.Write)) {
												// ダウンロードビットバッファ
												byte[] buffer = new byte[CHUNK_SIZE];
												bool isMoreToRead = true;

												if (totalRead != 0) {
													fstream.Position = totalRead;
												}

												do {
													token.ThrowIfCancellationRequested();

													int read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
													if (read == 0) {
														isMoreToRead = false;
													}
													else {
														// Only the bytes actually read are copied and
														// written, so a short final read does not write
														// stale buffer contents.
														byte[] tmp = new byte[read];
														buffer.ToList().CopyTo(0, tmp, 0, read);

														fstream.Write(tmp, 0, read);

														totalRead += read;

														this.OnDownloadPackageProgressChanged(new DownloadPackageProgressChangedEventArgs(appPackage.Name, totalRead, totalSize, false));
													}
												} while (isMoreToRead);
											}
										}
									}
								}
							}

							// A pass that reaches here ends the loop.
							retryOnError = false;
						}
						catch (Exception e) {
							// Cancellation is never offered for retry; it always propagates.
							if (e is TaskCanceledException || e is OperationCanceledException) {
								throw;
							}

							// The error event carries the current byte counts, and the handler's
							// RetryOnError value decides whether the loop repeats.
							if (retryable) {
								var ee = new DownloadPackageProgressChangedEventArgs(appPackage.Name, totalRead, totalSize, true);
								this.OnDownloadPackageProgressChanged(ee);
								retryOnError = ee.RetryOnError;
							}

							if (!retryOnError) {
								throw;
							}
						}
					}
					while (retryOnError);

					// Raised before the in-progress flag is removed.
					this.OnDownloadPackageCompleted(new PackageInstallationEventArgs(appPackage));

					// 処理終了
					File.Delete(tempDownloadFilePath);
				}
				catch (Exception ex) {
					// Any failure, including cancellation, deletes the partially written file
					// before rethrowing, while the in-progress flag is left behind.
					LogManager.Logger.Error("パッケージダウンロード異常。", ex);

					if (File.Exists(downloadFilePath)) {
						File.Delete(downloadFilePath);
					}

					throw;
				}
			}, token).ConfigureAwait(false);

			LogManager.Logger.Information($"パッケージダウンロード完了。Package={appPackage.Name}");
		}

		/// <summary>
		/// Clears dstDirPath, opens the archive with the shared password, and reads the descriptor
		/// into memory. Name or version mismatch throws before anything is extracted. On any
		/// exception the destination is deleted and the exception rethrown; cancellations are not
		/// logged.
		/// </summary>
		public virtual async Task ExtractAsync(IAppPackage appPackage, string srcFilePath, string dstDirPath, CancellationToken token, bool removeSrcFile = true) {
			LogManager.Logger.Information($"パッケージ展開開始。Package={appPackage.Name}");
			this.OnExtractPackageStarted(new PackageInstallationEventArgs(appPackage));

			await Task.Run(() => {
				bool isCanceled = false;
				try {
					// 展開先クリア
					if (Directory.Exists(dstDirPath)) {
						// Recursive delete first, so extraction never merges into earlier
						// contents.
						Directory.Delete(dstDirPath, true);
					}
					Directory.CreateDirectory(dstDirPath);

					// パッケージ対象バージョン確認
					using (ZipFile zipFile = new ZipFile(srcFilePath)) {
						zipFile.AlternateEncodingUsage = ZipOption.Always;
						zipFile.AlternateEncoding = System.Text.Encoding.UTF8;
						zipFile.Password = AES_PASSWORD;
						using (var memStream = new MemoryStream()) {
							zipFile[APPACKAGE_FILE_NAME].Extract(memStream);
							var extractedAppPackage = JsonSerializer.FromJsonString<AppPackage>(System.Text.Encoding.UTF8.GetString(memStream.ToArray()), null);
							// These exceptions reach the catch below, which removes the freshly
							// created destination.
							if (extractedAppPackage.Name != appPackage.Name) {
								throw new ApplicationException($@"パッケージ名不一致。Target={appPackage.Name}, Extracted={extractedAppPackage.Name}");
							}
							if (extractedAppPackage.Version != appPackage.Version) {
								throw new ApplicationException($@"バージョン不一致。Target={appPackage.Version}, Extracted={extractedAppPackage.Version}");
							}
						}

						zipFile.ExtractProgress += (object sender, ExtractProgressEventArgs args) => {
							// Events with zero counts are skipped; throwing from this handler on
							// cancellation aborts ExtractAll.
							if (args.EntriesExtracted == 0 || args.EntriesTotal == 0) {
								return;
							}

							token.ThrowIfCancellationRequested();
							this.OnExtractPackageProgressChanged(new ExtractPackageProgressChangedEventArgs(appPackage.Name, args.EntriesExtracted, args.EntriesTotal));
						};
						zipFile.ExtractAll(dstDirPath);
					}

					this.OnExtractPackageCompleted(new ExtractPackageCompletedEventArgs(appPackage, dstDirPath));
					// The marker is written after the completion event, so it exists only when
					// extraction and the handler both succeed.
					File.WriteAllText(Path.Combine(dstDirPath, EXTRACTED_FILE_NAME), "");
				}
				catch (Exception ex) {
					if (ex is OperationCanceledException) {
						isCanceled = true;
					}
					else {
						LogManager.Logger.Error("パッケージ展開異常。", ex);
					}

					if (Directory.Exists(dstDirPath)) {
						Directory.Delete(dstDirPath, true);
					}

					throw;
				}
				finally {
					// キャンセルした場合は削除は行わない
					if (!isCanceled && removeSrcFile) {
						try {
							if (File.Exists(srcFilePath)) {
								File.Delete(srcFilePath);
							}
						}
						catch (Exception ex) {
							LogManager.Logger.Error("ダウンロードパッケージファイル削除異常。", ex);
						}
					}
				}
			}, token).ConfigureAwait(false);

			LogManager.Logger.Information($"パッケージ展開完了。Package={appPackage.Name}");
		}

		/// <summary>
		/// Builds the archive with the descriptor from appPackage.ToJson, then every file under
		/// srcDirPath recursively. It uses AES-256 entry encryption, UTF-8 names and Zip64 when
		/// sizes require it, and saves to dstDirPath plus dstFileName.
		/// </summary>
		public virtual async Task ArchiveAsync(IAppPackage appPackage, string srcDirPath, string dstDirPath, string dstFileName) {
			if (srcDirPath == null) {
				throw new ArgumentNullException(nameof(srcDirPath));
			}
			if (dstDirPath == null) {
				throw new ArgumentNullException(nameof(dstDirPath));
			}
			if (dstFileName == null) {
				throw new ArgumentNullException(nameof(dstFileName));
			}

			await Task.Run(() => {
				using (var zipFile = new ZipFile()) {
					zipFile.AlternateEncodingUsage = ZipOption.Always;
					zipFile.AlternateEncoding = System.Text.Encoding.UTF8;
					zipFile.Password = AES_PASSWORD;
					zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
					zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
					zipFile.AddEntry(APPACKAGE_FILE_NAME, appPackage.ToJson());
					// "*" selects all files, the empty archive path places entries relative to the
					// archive root, and true recurses into subdirectories.
					zipFile.AddSelectedFiles(@"*", srcDirPath, @"", true);
					zipFile.Save(Path.Combine(dstDirPath, dstFileName));
				}
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// The result depends only on whether the descriptor file exists directly in
		/// packageDirPath.
		/// </summary>
		public virtual bool IsInstalled(IAppPackage appPackage, string packageDirPath) {
			return File.Exists(Path.Combine(packageDirPath, APPACKAGE_FILE_NAME));
		}

		/// <summary>
		/// Scans top-level directories named packageName followed by an underscore, keeping those
		/// that hold the extraction marker. The version is the text after the last underscore of
		/// the path, e.g. "...\Viewer_1.2.0" gives "1.2.0". When several match, the last one
		/// enumerated wins, and null is returned when none match.
		/// </summary>
		public virtual string GetInstalledVersion(string packageDirPath, string packageName) {
			if (packageDirPath == null) {
				throw new ArgumentNullException(nameof(packageDirPath));
			}
			if (packageName == null) {
				throw new ArgumentNullException(nameof(packageName));
			}

			string version = null;

			string[] packageDirPaths = Directory.GetDirectories(packageDirPath, packageName + @"_*", SearchOption.TopDirectoryOnly);
			for (int i = 0; i < packageDirPaths.Length; ++i) {
				string dirPath = packageDirPaths[i];
				if (File.Exists(Path.Combine(dirPath, EXTRACTED_FILE_NAME))) {
					int versionIndex = dirPath.LastIndexOf('_');
					if (versionIndex >= 0) {
						version = dirPath.Substring(versionIndex + 1);
					}
				}
			}

			return version;
		}

		/// <summary>
		/// Each raiser tolerates having no subscribers. Started events fire on the caller's thread,
		/// while progress and completion events fire inside the Task.Run work.
		/// </summary>
		protected virtual void OnDownloadPackageStarted(PackageInstallationEventArgs eventArgs) {
			this.DownloadPackageStarted?.Invoke(this, eventArgs);
		}
		protected virtual void OnDownloadPackageProgressChanged(DownloadPackageProgressChangedEventArgs eventArgs) {
			this.DownloadPackageProgressChanged?.Invoke(this, eventArgs);
		}
		protected virtual void OnDownloadPackageCompleted(PackageInstallationEventArgs eventArgs) {
			this.DownloadPackageCompleted?.Invoke(this, eventArgs);
		}
		protected virtual void OnExtractPackageStarted(PackageInstallationEventArgs eventArgs) {
			this.ExtractPackageStarted?.Invoke(this, eventArgs);
		}
		protected virtual void OnExtractPackageProgressChanged(ExtractPackageProgressChangedEventArgs eventArgs) {
			this.ExtractPackageProgressChanged?.Invoke(this, eventArgs);
		}
		protected virtual void OnExtractPackageCompleted(ExtractPackageCompletedEventArgs eventArgs) {
			this.ExtractPackageCompleted?.Invoke(this, eventArgs);
		}
	}
}
