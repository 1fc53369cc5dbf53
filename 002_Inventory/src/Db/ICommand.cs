/*
 * Contract for a command that builds request text and parses the reply.
 */
namespace Inventory.Db
{
    public interface ICommand
    {
        string CreateRequest();
        bool ParseResponse(string response);
    }
}
