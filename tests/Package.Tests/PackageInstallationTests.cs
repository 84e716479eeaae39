/*
 * Installs packages from a local HTTP repository built by PackageRepository. A published package's
 * dependency list is parsed from JSON into AppDependencyPackages, installed, and checked through
 * the install-state queries. The second test writes a larger list into the repository folder, and
 * expects the latest-list lookup to return it with only the package not yet installed still
 * required.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Package;
using Belsarel.VI.Core.Serialization;

namespace Package.Tests
{
    public class PackageInstallationTests
    {
        [Fact]
        public async Task InstallDownloadsPackageFromRepositoryAndExtractsIt()
        {
            using var repository = new PackageRepository();
            var engine = await repository.PublishAsync("Engine", "1.2.0", "engine files");
            var packages = JsonSerializer.FromJsonString<AppDependencyPackages>(repository.DependencyJson(engine));

            await packages.InstallPackagesAsync(packages.GetRequiredInstallationPackages(), CancellationToken.None);

            var installed = packages.Packages.Single();
            Assert.True(packages.IsInstalled(installed));
            Assert.Equal("1.2.0", packages.GetInstalledVersion(installed));
            // Installation is expected to extract into PackageDirPath under a folder named
            // name_version, where the packed file comes back with its text.
            Assert.Equal("engine files", File.ReadAllText(Path.Combine(repository.PackageDirPath, "Engine_1.2.0", "content.txt")));
            // Once the package is installed, nothing is left to install.
            Assert.Empty(packages.GetRequiredInstallationPackages());
        }

        [Fact]
        public async Task LatestDependencyListFromRepositoryNamesPackagesToInstall()
        {
            using var repository = new PackageRepository();
            var engine = await repository.PublishAsync("Engine", "1.2.0", "engine files");
            var pyEnv = await repository.PublishAsync("PyEnv", "3.1.0", "python files");
            var current = JsonSerializer.FromJsonString<AppDependencyPackages>(repository.DependencyJson(engine));
            await current.InstallPackagesAsync(current.Packages, CancellationToken.None);
            // The lookup is expected to fetch the list under the app name from DependencyJson plus
            // the dependency-list extension, so the file must be named this way.
            File.WriteAllText(Path.Combine(repository.RepositoryDirPath, "ModelingTool" + AppDependencyPackages.DependencyPackagesFileExtension),
                repository.DependencyJson(engine, pyEnv));

            var latest = await current.GetLatestDependencyPackagesAsync();

            Assert.Equal(new[] { "Engine", "PyEnv" }, latest.Packages.Select(p => p.Name));
            // Engine 1.2.0 is already installed, so only PyEnv remains required.
            Assert.Equal(new[] { "PyEnv" }, latest.GetRequiredInstallationPackages().Select(p => p.Name));
        }
    }
}
