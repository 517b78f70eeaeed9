// Stands in for the public certificate authorities: one local CA that issues a TLS certificate for each host the Servers answer.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TradeCensus.Servers;

sealed class CertificateAuthority
{
	/// <summary>One CA per process, so every Servers instance in a test process is trusted through the same PEM.</summary>
	public static readonly CertificateAuthority Shared = new CertificateAuthority();

	readonly X509Certificate2 ca;
	readonly Dictionary<string, X509Certificate2> issued = new Dictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

	CertificateAuthority()
	{
		var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
		var request = new CertificateRequest("CN=TradeCensus Servers CA", key, HashAlgorithmName.SHA256);
		request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
		request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
		request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
		this.ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
	}

	public string Pem => this.ca.ExportCertificatePem();

	/// <summary>The certificate for <paramref name="host"/>, made on first use and kept.</summary>
	public X509Certificate2 For(string host)
	{
		lock (this.issued)
		{
			if (this.issued.TryGetValue(host, out var cert))
			{
				return cert;
			}

			var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
			var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
			var names = new SubjectAlternativeNameBuilder();
			names.AddDnsName(host);
			request.CertificateExtensions.Add(names.Build());
			request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
			request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
			request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
			request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(this.ca, true, false));
			var serial = new byte[8];
			RandomNumberGenerator.Fill(serial);
			using var signed = request.Create(this.ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
			cert = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
			this.issued[host] = cert;
			return cert;
		}
	}
}
