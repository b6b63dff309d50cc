/*
 * The input stream that each command's _Deserialize takes; it holds no data or methods.
 */
namespace tbt_drivers_api
{
    public class DriverApiInputStream
    {
    }
}
