/*
 * Lets other code ask any bomb for the id of its team.
 */
namespace balmy
{
    public interface IBomb
    {
        int GetTeamId();
    }
}
