/*
 * Holds one latitude and longitude pair as two public float fields.
 */
namespace belvevik
{
    public class BelvevikLocationInfo
    {
        public float latitude;

        public float longitude;
    }
}
