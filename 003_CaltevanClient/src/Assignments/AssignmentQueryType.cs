/*
 * Chooses which kind of assignments ListAssignments asks for.
 */
namespace Caltevan.Client.Assignments
{
    public enum AssignmentQueryType
    {
        All,
        Incomplete,
        PastDue,
        Complete,
        OnTime,
        Late,
        OverCost,
        Unscheduled
    }
}
