/*
 * Custom field id plus filter text, sent in arrays when creating or updating reports.
 */
using System;

namespace Caltevan.Client.ClientReports
{
  public class CustomFieldFilter
  {
    public Int64 customFieldId;
    public String filter;
  }
}
