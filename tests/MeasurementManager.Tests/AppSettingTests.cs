/*
 * Tests AppSetting against the XML file beside its assembly. The shipped file must give the
 * constructor defaults, and Write followed by Init must bring values back. A missing or non-XML
 * file must fail with ErrMsg true, and a file lacking one node must fail with ErrMsg false and
 * name that node in ErrorText. Every test that changes the file runs inside WithSettingFile.
 */
using System.IO;
using Xunit;

namespace MeasurementManager.Tests
{
    /// <summary>
    /// 実行ファイル横の MeasurementManager.xml を使うため、テストは順に実行し元の内容に戻す
    /// </summary>
    public class AppSettingTests
    {
        static readonly string SettingFile = Path.ChangeExtension(typeof(AppSetting).Assembly.Location, ".xml");

        /// <summary>
        /// Saves the file's bytes before the test and in finally writes them back, or deletes the
        /// file if none existed, so a test that leaves a broken or missing file does not affect the
        /// next one.
        /// </summary>
        static void WithSettingFile(System.Action test)
        {
            byte[] shipped = File.Exists(SettingFile) ? File.ReadAllBytes(SettingFile) : null;
            try
            {
                test();
            }
            finally
            {
                if (shipped != null) File.WriteAllBytes(SettingFile, shipped);
                else File.Delete(SettingFile);
            }
        }

        [Fact]
        public void ShippedSettingsGiveConstructorValues()
        {
            // A fresh AppSetting holds the constructor values that the loaded file is compared
            // against; this test only reads, so it needs no restore.
            var expected = new AppSetting();
            var loaded = new AppSetting();
            Assert.True(loaded.Init(), loaded.ErrorText);
            // Packing the sixteen fields into arrays checks them all with one assertion.
            Assert.Equal(
                new object[] { expected.Equip_Name, expected.History_Output, expected.History_Output_Path, expected.Measure_Count, expected.Language, expected.TorquUnit,
                               expected.TorquRangeLower, expected.TorquRangeUpper, expected.MesurementMethod, expected.TorqueCon, expected.ConnectionMode, expected.CurrentCon,
                               expected.E_Host_IP, expected.E_Host_Port, expected.E_Client_IP, expected.E_Client_Port },
                new object[] { loaded.Equip_Name, loaded.History_Output, loaded.History_Output_Path, loaded.Measure_Count, loaded.Language, loaded.TorquUnit,
                               loaded.TorquRangeLower, loaded.TorquRangeUpper, loaded.MesurementMethod, loaded.TorqueCon, loaded.ConnectionMode, loaded.CurrentCon,
                               loaded.E_Host_IP, loaded.E_Host_Port, loaded.E_Client_IP, loaded.E_Client_Port });
            // Channels 0 to 29 are compared field by field.
            for (int i = 0; i < 30; i++)
            {
                Channel e = expected.Channel[i], l = loaded.Channel[i];
                Assert.Equal(new object[] { e.coefficient, e.Update_Time, e.torque_lower, e.torque_upper, e.time_lower, e.time_upper },
                             new object[] { l.coefficient, l.Update_Time, l.torque_lower, l.torque_upper, l.time_lower, l.time_upper });
            }
        }

        [Fact]
        public void WrittenSettingsComeBackWithInit() => WithSettingFile(() =>
        {
            var setting = new AppSetting
            {
                Equip_Name = "Line 3",
                Language = Global.LANGUAGE.ENGLISH,
                TorquUnit = Global.TORQU_UNIT.CNM,
                MesurementMethod = Global.MEASUREMENT_METHOD.SIGNAL,
                ConnectionMode = AppSetting.CONNECT_MODE.E_CLIENT,
                E_Client_Port = 2000,
            };
            setting.TorqueCon.Parity = AppSetting.PARITY.EVEN;
            setting.CurrentCon.Com_No = "COM7";
            // Ten significant digits check that the written text keeps the double's precision; the
            // value must come back exactly.
            setting.Channel[29].coefficient = 0.0123456789;
            setting.Channel[29].Update_Time = "2026/12/14 10:00:00";
            string error;
            Assert.True(setting.Write(out error), error);

            var loaded = new AppSetting();
            Assert.True(loaded.Init());
            Assert.Equal("Line 3", loaded.Equip_Name);
            Assert.Equal(Global.LANGUAGE.ENGLISH, loaded.Language);
            Assert.Equal(Global.TORQU_UNIT.CNM, loaded.TorquUnit);
            Assert.Equal(Global.MEASUREMENT_METHOD.SIGNAL, loaded.MesurementMethod);
            Assert.Equal(AppSetting.CONNECT_MODE.E_CLIENT, loaded.ConnectionMode);
            Assert.Equal(2000, loaded.E_Client_Port);
            Assert.Equal(AppSetting.PARITY.EVEN, loaded.TorqueCon.Parity);
            Assert.Equal("COM7", loaded.CurrentCon.Com_No);
            Assert.Equal(0.0123456789, loaded.Channel[29].coefficient);
            Assert.Equal("2026/12/14 10:00:00", loaded.Channel[29].Update_Time);
        });

        [Fact]
        public void UnreadableFileStopsStartup() => WithSettingFile(() =>
        {
            // Deleting the file and then writing non-XML text cover both ways the file itself can
            // fail, and each must leave ErrMsg true.
            File.Delete(SettingFile);
            var missing = new AppSetting();
            Assert.False(missing.Init());
            Assert.True(missing.ErrMsg);

            File.WriteAllText(SettingFile, "not xml");
            var broken = new AppSetting();
            Assert.False(broken.Init());
            Assert.True(broken.ErrMsg);
        });

        [Fact]
        public void MissingNodeFailsWithoutErrMsg() => WithSettingFile(() =>
        {
            string error;
            // Writing the defaults first gives a known text, from which every exact
            // <TIME_UPPER>9.99</TIME_UPPER> element is removed. The file still parses, so the
            // failure comes from a missing value and ErrMsg must be false.
            Assert.True(new AppSetting().Write(out error), error);
            string text = File.ReadAllText(SettingFile);
            File.WriteAllText(SettingFile, text.Replace("<TIME_UPPER>9.99</TIME_UPPER>", ""));

            var setting = new AppSetting();
            Assert.False(setting.Init());
            Assert.False(setting.ErrMsg);
            Assert.Contains("TIME_UPPER", setting.ErrorText);
        });
    }
}
