/*
 * Summary row returned by ListClientReports; its Id is the value GetClientReport takes.
 */
using System;

namespace Caltevan.Client.ClientReports
{
  public class ClientReportListing
  {
    public Guid Id;
    public String Name;
    public String Description;
    public ClientReportType ClientReportType;
    public String For;
  }
}
