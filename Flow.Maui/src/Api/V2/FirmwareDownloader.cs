/*
 * Downloads a firmware zip with a token-authorized request, saves it to a file and compares its
 * CRC-32 with the expected checksum. DownloadFirmware streams the response through WriteToFile,
 * then VerifyChecksum reopens the file for CalculateCrc32. A mismatch deletes the file and throws
 * FirmwareUpdateException.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Force.Crc32;
using Flow.Maui.Headset;
using Flow.Maui.Models;

namespace Flow.Maui.Api.V2;

public class FirmwareDownloader
{
    private readonly string authToken;

    public FirmwareDownloader(string authToken)
    {
        this.authToken = authToken;
    }

    public async Task DownloadFirmware(FirmwareUpdateModel firmwareUpdateModel, string targetFilename)
    {
        try {
            using var httpClient = new System.Net.Http.HttpClient {Timeout = TimeSpan.FromSeconds(15)};
            var authHeader = new AuthenticationHeaderValue("Token", this.authToken);
            httpClient.DefaultRequestHeaders.Authorization = authHeader;

            await using var fwStream = await httpClient.GetStreamAsync(firmwareUpdateModel.FirmwareZipUrl);
            await WriteToFile(fwStream, targetFilename);
        } catch (Exception ex) {
            var networkEx = new NetworkException("Network error: " + ex.Message, firmwareUpdateModel.FirmwareZipUrl ?? "", ex);
            throw networkEx;
        }

        // The streams are disposed when the try block ends, so the file is complete before it is
        // reopened.
        if (!VerifyChecksum(targetFilename, firmwareUpdateModel.Checksum))
        {
            File.Delete(targetFilename);
            throw new FirmwareUpdateException("Invalid firmware checksum");
        }
    }

    private async Task WriteToFile(Stream stream, string fileName)
    {
        if (File.Exists(fileName))
        {
            File.Delete(fileName); 
        }

        await using var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
        await stream.CopyToAsync(fileStream);
    }

    private bool VerifyChecksum(string fileName, long checksum)
    {
        using var fileStream = new FileStream(fileName, FileMode.Open);
        var checksumValue = CalculateCrc32(fileStream);
        // Widening the unsigned CRC to long keeps values above int.MaxValue positive.
        return ((long)checksumValue) == checksum;
    }
    
    private uint CalculateCrc32(FileStream fileStream)
    {
        uint crc = 0;
        
        var buffer = new byte[1024];

        while (fileStream.Length != fileStream.Position)
        {
            var n = fileStream.Read(buffer, 0, buffer.Length);
            // Each chunk is appended to the running CRC, which starts at 0.
            crc = Crc32Algorithm.Append(crc, buffer, 0, n);
        }
        
        return crc;
    }
}
