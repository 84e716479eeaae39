// Stand-in for Windows.ApplicationModel (Package, PackageId, PackageVersion): a plain stand-in, called members only.
namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public string Name { get; internal set; }

        public string FullName { get; internal set; }

        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        public PackageId Id { get; internal set; }
    }
}
