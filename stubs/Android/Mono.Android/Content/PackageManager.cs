// Stand-in for Android.Content.PM.PackageManager: the app's own package, signed with the phone's debug certificate.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Android.Phone;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Signatures = 64 }

    public partial class Signature : Java.Lang.Object
    {
        readonly byte[] signature;
        public Signature(byte[] signature) { this.signature = signature; }
        public byte[] ToByteArray() => signature;
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public Signature[] Signatures { get; internal set; }
    }

    public partial class PackageManager : Java.Lang.Object
    {
        public partial class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known here; Android answers for any installed package
            // and throws NameNotFoundException only for one that is not installed.
            if (packageName != Android.App.Application.Context.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, Signatures = flags.HasFlag(PackageInfoFlags.Signatures) ? new[] { new Signature(DebugCertificate()) } : null };
        }

        static byte[] DebugCertificate()
        {
            var file = Path.Combine(Host.DataFolder, "debug.cer");
            if (!File.Exists(file))
            {
                using (var key = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=Android Debug,O=Android,C=US", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    File.WriteAllBytes(file, request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(30)).Export(X509ContentType.Cert));
                }
            }
            return File.ReadAllBytes(file);
        }
    }
}

namespace Android.Content
{
    public partial class Context
    {
        public PM.PackageManager PackageManager => new PM.PackageManager();
    }
}
