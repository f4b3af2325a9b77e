/*
 * Declares operations on saved client reports. Every call carries an account login, user login and
 * password, and returns a FallibleResponse, typed where data comes back. CreateClientReport yields
 * the Guid that Get, Update and Delete then take, and ListClientReports gives summaries whose Ids
 * serve the same purpose.
 */
using System;
using Caltevan.API;
using Caltevan.Client.ClientReports;

namespace Caltevan.Client
{
  public interface IClientReports
  {
    FallibleResponse DeleteClientReport(String accountLogin, String userLogin, String password, Guid id);
    FallibleResponse<Guid> CreateClientReport(String accountLogin, String userLogin, String password, ClientReportType reportType, Int64[] delineations, String taskNameFilter, CustomFieldFilter[] customFieldFilters, String dateFrom, String dateTo, Int64[] userIds, Int64[] clientUserIds, String name, String description, Boolean displayNotes);
    /// <summary>
    /// Takes no report type, so through this interface a report's kind is fixed when it is created.
    /// </summary>
    FallibleResponse UpdateClientReport(String accountLogin, String userLogin, String password, Guid id, Int64[] delineations, String taskNameFilter, CustomFieldFilter[] customFieldFilters, String dateFrom, String dateTo, Int64[] userIds, Int64[] clientUserIds, String name, String description, Boolean displayNotes);
    FallibleResponse<ClientReport> GetClientReport(String accountLogin, String userLogin, String password, Guid id);
    FallibleResponse<ClientReportListing[]> ListClientReports(String accountLogin, String userLogin, String password);
  }
}
