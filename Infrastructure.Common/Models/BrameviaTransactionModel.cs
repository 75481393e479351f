/*
 * Another empty model class, with no properties, fields or methods.
 */
namespace Infrastructure.Common.Models
{
    public class BrameviaTransactionModel
    {
    }
}
