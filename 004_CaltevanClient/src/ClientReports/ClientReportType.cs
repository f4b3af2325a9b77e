/*
 * Byte-backed report kinds; Unspecified is zero, the value an unset field holds.
 */
namespace Caltevan.Client.ClientReports
{
  public enum ClientReportType : byte
  {
    Unspecified,
    Breakdown,
    Grid,
    TimeLog
  }
}
