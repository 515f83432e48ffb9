/*
 * Codes 0 to 4 that tell upload, download and abort responses apart.
 */
namespace Dorlarel.Communication.CAN
{
    public enum SCS : byte
    {
        upload_segment_response = 0,
        download_segment_response = 1,
        initiate_upload_response = 2,
        initiate_download_response = 3,
        abort = 4
    }
}
