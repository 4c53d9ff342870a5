/*
 * Declares device checks for free space, database, folder and file paths, network and Wi-Fi state,
 * battery charge and charging, IP address, device model, and whether an upload may run.
 */
namespace ElraTia.Services.Interfaces
{
    public interface IDeviceService
    {
        bool HasSpace();
        bool HasSpace(float space);
        string CreateDatabasePath(string filename);
        bool PathExists(string path);
        string CreateFolderPath(string folderName);
        string CreateFileName();
        bool IsConnectToWifi();
        bool IsConnectToWifi2();
        bool HasConnection(bool checkData);
        string GetIpAddress();
        bool HasDecentCharge();
        bool IsCharging();
        string GetDeviceModel();
        bool CanUpload();
    }
}
