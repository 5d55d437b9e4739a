/*
 * Edits a history filter made of an optional work channel and torque, time and total results. The
 * constructor stores the current filter and sizes the window from the caller's dimensions. On load
 * the combo boxes are filled with localized labels and preselected from the stored values. OK
 * copies the selections back into the public fields and sets DialogResult to true. Cancel closes
 * with the fields left as passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using static MeasurementManager.HistoryControl;

namespace MeasurementManager
{
	/// <summary>
	/// SetFilterWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SetFilterWindow : Window
	{
		private LanguageSetting LanData = null;
		public int? TargetChannel = null;
		public RESULT TorqueResult = RESULT.NONE;
		public RESULT TimeResult = RESULT.NONE;
		public RESULT TotalResult = RESULT.NONE;

		public SetFilterWindow(LanguageSetting Lanfile, int? targetChannel, RESULT torqueResult, RESULT timeResult, RESULT totalResult, double Height, double Width)
		{
			this.InitializeComponent();

			this.TargetChannel = targetChannel;
			this.TorqueResult = torqueResult;
			this.TimeResult = timeResult;
			this.TotalResult = totalResult;
			this.LanData = Lanfile;
			// Scales the caller's size, e.g. a height of 1000 and a width of 1500 give an 800 by
			// 720 window.
			this.Height = Height * 0.8;
			this.Width = Width * 0.48;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.LanData.Target = Global.MODE.HISTORY;
			this.Work_Channel_Text.Content = this.LanData.GetWindowText("WORK_CHANNEL");
			this.Torque_Result_Text.Content = this.LanData.GetWindowText("TORQUE_RESULT");
			this.Time_Result_Text.Content = this.LanData.GetWindowText("TIME_RESULT");
			this.Total_Result_Text.Content = this.LanData.GetWindowText("TOTAL_RESULT");

			// Index 0 holds the localized NONE label, so channel n sits at index n, e.g. CH3 at
			// index 3.
			var ch = new List<string>();
			ch.Add(this.LanData.GetWindowText("NONE"));
			for (int i = 1; i <= Define.CH_COUNT; i++)
			{
				ch.Add(string.Format("CH{0}", i.ToString()));
			}
			// One list serves all three result combos. GetCombo passes the "OK" and "NG" texts to
			// Enum.Parse as RESULT member names.
			var result = new List<string>();
			result.Add(this.LanData.GetWindowText("NONE"));
			result.Add("OK");
			result.Add("NG");

			this.SetChannel.ItemsSource = ch;
			this.SetTorqueResult.ItemsSource = result;
			this.SetTimeResult.ItemsSource = result;
			this.SetResult.ItemsSource = result;

			this.SetCombo();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			this.GetCombo();
			this.DialogResult = true;
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void SetCombo()
		{
			if (this.TargetChannel == null)
			{
				this.SetChannel.SelectedIndex = 0;
			}
			else
			{
				string targetch = string.Format("CH{0}", this.TargetChannel);
				// IndexOf gives -1 for a channel not in the list, which leaves the combo with no
				// selection.
				this.SetChannel.SelectedIndex = this.SetChannel.Items.IndexOf(targetch);
			}
			string torquestr = this.ResultToStr(this.TorqueResult);
			this.SetTorqueResult.SelectedIndex = this.SetTorqueResult.Items.IndexOf(torquestr);
			string timestr = this.ResultToStr(this.TimeResult);
			this.SetTimeResult.SelectedIndex = this.SetTimeResult.Items.IndexOf(timestr);
			string totalstr = this.ResultToStr(this.TotalResult);
			this.SetResult.SelectedIndex = this.SetResult.Items.IndexOf(totalstr);
		}

		private void GetCombo()
		{
			string str = this.LanData.GetWindowText("NONE");

			string targetch = this.SetChannel.SelectedValue.ToString();
			if (targetch == str)
			{
				this.TargetChannel = null;
			}
			else
			{
				// TrimStart drops every leading 'C' or 'H', so "CH12" parses as 12.
				this.TargetChannel = int.Parse(targetch.TrimStart(new char[] { 'C', 'H' }));
			}

			string torquestr = this.SetTorqueResult.SelectedValue.ToString();
			if (torquestr == str)
			{
				// Maps the localized label back to the enum name so Enum.Parse accepts it.
				torquestr = "NONE";
			}
			this.TorqueResult = (RESULT)Enum.Parse(typeof(RESULT), torquestr);

			string timestr = this.SetTimeResult.SelectedValue.ToString();
			if (timestr == str)
			{
				timestr = "NONE";
			}
			this.TimeResult = (RESULT)Enum.Parse(typeof(RESULT), timestr);

			string totalstr = this.SetResult.SelectedValue.ToString();
			if (totalstr == str)
			{
				totalstr = "NONE";
			}
			this.TotalResult = (RESULT)Enum.Parse(typeof(RESULT), totalstr);
		}

		private string ResultToStr(RESULT comboselect)
		{
			string str = this.LanData.GetWindowText("NONE");
			string result = "";
			// Inverse of GetCombo's mapping: NONE shows as the localized label, and other values
			// show as their enum names, which IndexOf must find among the combo items.
			if (comboselect == RESULT.NONE)
			{
				result = str;
			}
			else
			{
				result = comboselect.ToString();
			}
			return result;
		}
	}
}
