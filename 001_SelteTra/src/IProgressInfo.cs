/*
 * Contract for a progress dialog that sets a title, message, progress bar and button set, shows
 * itself modally, closes with a result and sets a next action.
 */
using System;
using System.Windows.Forms;

namespace SelteTra
{
	public interface IProgressInfo
	{
		void SetTitle(string title);
		void SetMessage(string msg);
		void SetProgess(bool visible, int maximum, int value);
		void SetButtonsMode(string btnID);
		DialogResult ShowDialog(string title, string msg);
		DialogResult ShowDialog(string title, string msg, string buttons, int progressMax, int progressPos);
		DialogResult ShowMessage(string title, string msg);
		void Close(DialogResult result);
		void SetNextAction(Action action);
		void SetAlwaysActive(bool active);
	}
}
