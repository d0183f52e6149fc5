// Stand-in for the tool-crib host program: the interfaces a machine plug-in implements.
using System;
using System.Collections.Generic;

namespace ValviVik.ATR.Hardware
{
    /// <summary>
    /// The answers of a machine to a status request.
    /// </summary>
    public enum HardwareStatus
    {
        Success,
        DrawerIsOpen,
        RequestHasFailed
    }

    public delegate void HardwareEventHandler(object sender, HardwareStatus status);

    /// <summary>
    /// The host's calls to the hardware of a machine.
    /// </summary>
    public interface IMachineHardwareInterface : IDisposable
    {
        event HardwareEventHandler ReportStatus;
        void Initialize();
        HardwareStatus QueryStatus(string cribBin);
        object VendSelection(object hardwareAddress);
        object GetHardwareAddressFromCribBin(string cribBin);
        void FocusStatusOnDrawer(string cribBin);
        bool PreVend(string cribBin);
    }

    public interface IVendSelection
    {
        object VendSelection(object hardwareAddress);
    }

    public interface ISpeedBump
    {
        object SetSpeedBump(object param);
    }

    public interface IResetController
    {
        object ResetControllerBoard();
    }

    /// <summary>
    /// Marks a machine that shows the items of a checkout.
    /// </summary>
    public interface IShowCheckoutItems
    {
    }

    /// <summary>
    /// What the host's settings editor asks of a machine's settings.
    /// </summary>
    public interface ISettingsHelper
    {
        System.Configuration.ApplicationSettingsBase GetDefaultSettings(Type machineType);
        System.Configuration.ApplicationSettingsBase GetCribSettings(int crib, Type machineType);
        bool IsVisibleCentrally(string propertyName);
        bool IsBrowsable(string propertyName);
        bool IsMasked(string propertyName);
        bool IsReadOnly(string propertyName);
        IEnumerable<string> GetAllCategories();
        string GetCategory(string propertyName);
        int? GetCribType();
    }

    public interface IProvideSettingsChoices
    {
        IEnumerable<SettingChoice> GetChoices(string propertyName);
    }

    /// <summary>
    /// One value the settings editor offers for a setting.
    /// </summary>
    public class SettingChoice
    {
        public SettingChoice(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}

namespace ValviVik.ATR.Hardware.MachineSpecificBL
{
    public enum IssueMode
    {
        Issue,
        CountIssue
    }
}
