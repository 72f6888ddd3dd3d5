// Stand-in for SYC.SuperDog, the encrypted dongle (a device) driver: no dongle is ever attached here.
namespace SYC.SuperDog
{
    public class EncryptedDogContent
    {
        public string? SN { get; set; }
    }

    public static class EncryptedDog
    {
        public static bool CheckEncryptedDogStatus() => false;

        public static EncryptedDogContent? GetEncryptedDogContent() => null;
    }
}
