/*
 * Lists the states of a search: none, running, cancelled, completed.
 */
namespace Fenvinia.Enums
{
    public enum CurrentOperaton
    {
        None, FindPlagiarism, SearchCancelled, SearchCompleted
    }
}
