/*
 * Four web address constants. Three end in a slash, while the mobile download one ends in a query
 * string instead.
 */
namespace EvriLix.Shared.Data;

public static class UriConstants
{
  public const string APP_DOWNLOAD_URL = "https://www.product.example/download/windows/";
  public const string MOBILE_APP_DOWNLOAD_URL = "https://mobile-link.example/app/placeholder?af_qr=true";
  public const string MELRANEX_CDN = "https://downloads.product-cdn.example/";
  public const string CLOUD_URL = "https://cloud.product.example/";
}
