/*
 * Lowercase names of the gzip and deflate content codings, as string constants.
 */
namespace Talnerex.SEM.Synchronization.OData
{
	public static class Encoding
	{
		public const string GZip = "gzip";
		public const string Deflate = "deflate";
	}
}
