/*
 * Declares the contracts that shared code uses to reach platform features, with the enums they
 * exchange. These cover biometrics, device details, file download, barcode images, network state,
 * the status bar, card scanning, settings storage, encryption and push registration. MainActivity
 * registers an Android implementation for each interface except IEncryptionProvider, which the XOR
 * provider in Common implements.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SylaFen.Models;
using SylaFen.Models.AAAA.Application;

namespace SylaFen.Abstractions
{
    public enum BiometricType { None, Any, Fingerprint, FacialRecognition, RetinalScan }

    public enum DeviceOsType { Android }

    public enum DeviceTheme { NotSupported }

    public interface IBioMetricSecurity
    {
        BiometricType BioMetricsAvailable(BiometricType biometricType);
        /// <summary>
        /// Called with no argument, it asks for fingerprint authentication.
        /// </summary>
        Task<bool> AuthenticateBiometrics(BiometricType biometricType = BiometricType.Fingerprint);
    }

    public interface IDeviceHelper
    {
        string ActualApplicationIdentifier { get; }
        string ApplicationIdentifier { get; }
        string GetDeviceId { get; }
        string DeviceModel { get; }
        string DeviceOsVersion { get; }
        string ApplicationVersion { get; }
        DeviceOsType Platform { get; }
        DeviceTheme DeviceTheme { get; }
        string ReturnFontName(string fileName, string fontName);
        void HandlePermissions();
        bool LocationPrerequisites(out string message);
        HttpClientHandler GetHttpClientHandler();
        void DialNumber(string number);
        void SendEmail(string to = null, string subject = null, string body = null);
        void SendSms(string sendTo = null, string message = null);
    }

    public interface IFileDownloader
    {
        Task<byte[]> DownloadFile(string url);
    }

    public interface ILoyaltyHelper
    {
        Stream GenerateCode(string dataToEncode, int width, int height, bool rotate, CodeGenerationType codeType);
    }

    public interface INetworkHelper
    {
        string IpAddress { get; }
        byte[] IpAddressBytes { get; }
        string WirelessSsid { get; }
        void ClearCookie(string cookieSite);
    }

    public interface IStatusBarPlatformSpecific
    {
        void SetStatusBarColor(Xamarin.Forms.Color formsColor);
        int GetStatusBarHeight();
    }

    public interface ICardScanner
    {
        event EventHandler CardScanned;
        event EventHandler Canceled;
        void StartCardScan();
    }

    public interface ISettingsProvider
    {
        /// <summary>
        /// Overload resolution matters with bool values. GetValueOrDefault&lt;bool&gt;("k", true)
        /// binds to this overload, so true means encrypted, not the default value. A third argument
        /// of type bool falls to the next overload, because the fileName parameter of the general
        /// form is a string.
        /// </summary>
        T GetValueOrDefault<T>(string key, bool encrypted);
        T GetValueOrDefault<T>(string key, T defaultValue, bool encrypted);
        T GetValueOrDefault<T>(string key, T defaultValue = default, string fileName = null, bool encrypted = false);
        bool AddOrUpdateValue<T>(string key, T value, bool encrypted);
        bool AddOrUpdateValue<T>(string key, T value, string fileName = null, bool encrypted = false);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }

    public interface IEncryptionProvider
    {
        string EncryptData(string data, string key);
        string DecryptData(string data, string key);
    }

    public interface IRegisterPushService
    {
        event EventHandler<ModelRegisterPushResponse> RegisteredWithBrirorio;
    }
}
