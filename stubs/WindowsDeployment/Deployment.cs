// Stand-in for Windows.Management.Deployment (PackageManager): a plain stand-in, called members only.
// MSIX deployment exists only on Windows: here no package is installed for the user, and adding or
// removing a package finishes with an error that says so. (016's AppInitializer uses the
// family-name lookup and RemovePackageAsync.)
using System;
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions : uint
    {
        None = 0,
        ForceApplicationShutdown = 0x1,
    }

    public struct DeploymentProgress
    {
    }

    public sealed class DeploymentResult
    {
        internal DeploymentResult(string errorText)
        {
            ErrorText = errorText;
        }

        public string ErrorText { get; }
    }

    public class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return Array.Empty<Package>();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return Array.Empty<Package>();
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> RemovePackageAsync(string packageFullName)
        {
            return new DeploymentOperation(AsyncStatus.Error, new DeploymentResult("Package not found. Package=" + packageFullName));
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            string errorText = File.Exists(packageUri.LocalPath)
                ? "MSIX deployment is not available on this platform. Package=" + packageUri.LocalPath
                : "Package file not found. Package=" + packageUri.LocalPath;
            return new DeploymentOperation(AsyncStatus.Error, new DeploymentResult(errorText));
        }

        private sealed class DeploymentOperation : IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress>
        {
            private readonly DeploymentResult result;
            private AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> completed;

            public DeploymentOperation(AsyncStatus status, DeploymentResult result)
            {
                Status = status;
                this.result = result;
            }

            public AsyncStatus Status { get; }

            public AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> Completed
            {
                get { return completed; }
                set
                {
                    completed = value;
                    // The operation has already finished, so the handler runs as soon as it is set.
                    value?.Invoke(this, Status);
                }
            }

            public DeploymentResult GetResults()
            {
                return result;
            }
        }
    }
}
