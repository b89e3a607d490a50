/*
 * Declares an empty model class that carries no data.
 */
namespace CrowdSafeMap.Model
{
    public class SeverInfoModel
    {
    }
}
