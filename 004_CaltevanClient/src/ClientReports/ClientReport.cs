/*
 * Plain data holder for one saved client report's settings. Its fields mirror the parameters of
 * CreateClientReport, and GetClientReport returns it.
 */
using System;

namespace Caltevan.Client.ClientReports
{
  public class ClientReport
  {
    public Guid Id;
    public ClientReportType ReportType;
    public Int64[] Delineations;
    public String TaskNameFilter;
    public CustomFieldFilter[] CustomFieldFilters;
    public String DateFrom;
    public String DateTo;
    public Int64[] UserIds;
    public Int64[] ClientUserIds;
    public String Name;
    public String Description;
    public Boolean DisplayNotes;
  }
}
