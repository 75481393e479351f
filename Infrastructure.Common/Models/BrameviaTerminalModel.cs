/*
 * Declares an empty model class that carries no properties or behaviour.
 */
namespace Infrastructure.Common.Models
{
    public class BrameviaTerminalModel
    {
    }
}
