/*
 * Runs a document's open, close, new, save and save-as cycle through Command objects whose enabled
 * state follows an open or closed flag and whether a file name is known. Each Do method first lets
 * a subscribed handler refuse the action through a ref bool, then changes state and the
 * recent-file history. The history keeps at most five names, newest first, and is copied into the
 * submenus of menu items attached to the reopen command. It is read from an XML profile section
 * when the object is built and when a reopen menu is attached, and written back by SaveConfig,
 * which the finalizer calls.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using AMS.Profile;

namespace renriren.Command {
	public class UsedFilenameCollection : ArrayList {
		public new string this[int index] {
			get {
				return base[index] as string;
			}
		}

		/// <summary>
		/// Moves an existing name, or inserts a new one, at the front, then drops the oldest past
		/// five; adding b to [a, b, c] gives [b, a, c], so no name is stored twice.
		/// </summary>
		public void Add(string c){
			int i = IndexOf(c);
			if (i>-1) RemoveAt (i);
			base.Insert(0, c);
			while (Count > 5)
				RemoveAt(Count - 1);
		}
	}

	public class FileCommands {
		enum State {Open=1, Close}
		string fFilter="";
		int fFilterIndex = 0;
		State fstate = State.Close;
		/// <summary>
		/// True only after an open or save gave the document a path; Save checks it, so a document
		/// made by New must go through SaveAs first.
		/// </summary>
		bool isFileNameKnown = false;
		private string fFileName = "";

		UsedFilenameCollection UsedFileList = new UsedFilenameCollection();

		CommandCollection CommandList = new CommandCollection();
		OpenFileDialog OpenDialog = new OpenFileDialog();
		SaveFileDialog SaveDialog = new SaveFileDialog();

		public event HandleWithFileCommand OnOpen;
		public event HandleWithoutFileCommand OnClose;
		public event HandleWithoutFileCommand OnNew;
		public event HandleWithFileCommand OnSave;
		public string Filter {
			get {
				return fFilter;
			}
			set {
				fFilter = value;
			}
		}
		public int FilterIndex {
			get {
				return fFilterIndex;
			}
			set {
				fFilterIndex = value;
			}
		}

		public Command Open = null;
		public Command Close = null;
		public Command New = null;
		public Command Save = null;
		public Command SaveAs = null;
		protected Command ReOpen = null;
		private readonly string ReOpenSection = "ReOpen";

		public void Update() {
			CommandList.Update();
		}

		public FileCommands() {
			Open = new Command("Open", CommandList);
			Open.OnExecute+=new HandleExecute(OpenExecute);
			Open.OnUpdate+=new HandleUpdate(OpenUpdate);

			Close = new Command("Close", CommandList);
			Close.OnExecute+= new HandleExecute(CloseExecute);
			Close.OnUpdate+= new HandleUpdate(CloseUpdate);

			New = new Command("New", CommandList);
			New.OnExecute+= new HandleExecute(NewExecute);
			New.OnUpdate+= new HandleUpdate(NewUpdate);

			Save = new Command("Save", CommandList);
			Save.OnExecute+=new HandleExecute(SaveExecute);
			Save.OnUpdate+=new HandleUpdate(SaveUpdate);

			SaveAs = new Command("SaveAs", CommandList);
			SaveAs.OnExecute+=new HandleExecute(SaveAsExecute);
			SaveAs.OnUpdate+=new HandleUpdate(SaveAsUpdate);
			
			ReOpen = new Command("ReOpen", CommandList);
			ReOpen.OnExecute+= new HandleExecute(ReOpenExecute);
			ReOpen.OnUpdate+= new HandleUpdate(ReOpenUpdate);
			LoadConfig();
		}

		~FileCommands() {
			SaveConfig ();
		}

		private void OpenUpdate (ref bool enable) {
			enable = fstate == State.Close;
		}

		private void OpenExecute (Object sender) {
			OpenDialog.Filter = fFilter;
			OpenDialog.FilterIndex = fFilterIndex;
			if (OpenDialog.ShowDialog()==DialogResult.OK)
				DoOpen (OpenDialog.FileName);
		}

		private void CloseUpdate (ref bool enable) {
			enable = fstate == State.Open;
		}

		private void CloseExecute (Object sender) {
			DoClose();
		}

		private void NewUpdate (ref bool enable) {
			enable = fstate == State.Close;
		}

		private void NewExecute (Object sender) {
			DoNew();
		}

		private void SaveUpdate (ref bool enable) {
			enable = fstate == State.Open & isFileNameKnown;
		}

		private void SaveExecute (Object sender) {
			DoSave (fFileName);
		}

		private void SaveAsUpdate (ref bool enable) {
			enable = fstate == State.Open;
		}

		private void SaveAsExecute (Object sender) {
			SaveDialog.Filter = fFilter;
			SaveDialog.FilterIndex = fFilterIndex;
			if (SaveDialog.ShowDialog() == DialogResult.OK)
				DoSave (SaveDialog.FileName);
		}
		
		private void ReOpenUpdate (ref bool enable) {
			// Reopen needs a closed document and at least one remembered name.
			enable = (fstate == State.Close) & UsedFileList.Count > 0;
		}

		/// <summary>
		/// The clicked submenu item's text is the file name, as set in RefreshReOpenMenuList.
		/// </summary>
		private void ReOpenExecute (Object sender) {
			MenuItem tempItem = sender as MenuItem;
			DoOpen (tempItem.Text);
		}

		/// <summary>
		/// A handler sets tempOk to false to refuse; the state then stays as it was, but the
		/// commands are still refreshed.
		/// </summary>
		public void DoOpen (string _filename) {
			bool tempOk = true;
			if (OnOpen != null)
				OnOpen(this, _filename, ref tempOk);
			if (tempOk) {
				state = State.Open;
				isFileNameKnown = true;
				fFileName = _filename;
				UsedFileList.Add(_filename);
				RefreshReOpenMenuList();
			}
			CommandList.Update();
		}
		public void DoClose () {
			bool tempOk = true;
			if (OnClose!=null)
				OnClose(this, ref tempOk);
			if (tempOk) {
				// Closing leaves fFileName as it was, so FileName still returns the last path.
				state = State.Close;
				isFileNameKnown = false;
			}
			CommandList.Update();
		}

		public void DoNew () {
			bool tempOk = true;
			if (OnNew!= null)
				OnNew(this, ref tempOk);
			if (tempOk) {
				state = State.Open;
				isFileNameKnown = false;
			}
			CommandList.Update();
		}
		
		/// <summary>
		/// Unlike the other Do methods, this one refreshes commands only when the save is accepted,
		/// and it leaves the open or closed state unchanged.
		/// </summary>
		public void DoSave (string _filename) {
			bool tempOk = true;
			if (OnSave!=null)
				OnSave(this, _filename, ref tempOk);
			if (tempOk) {
				fFileName = _filename;
				UsedFileList.Add (fFileName);
				isFileNameKnown  =true;
				RefreshReOpenMenuList();
				CommandList.Update();
			}
		}

		State state {
			set {
				fstate = value;
			}
			get {
				return fstate;
			}
		}
		public bool IsOpen {
			get {
				return state == State.Open;
			}
		}

		public string FileName {
			get {
				return fFileName;
			}
		}
		public void ReOpenAddMenu (MenuItem item) {
			// Registers the item with the reopen command; its own click handler is then taken off
			// so that only the generated submenu entries open files.
			ReOpen.AddControl (item);
			//Remove the handler 'DoExecute'
			item.Click -= new EventHandler(ReOpen.DoExecute);
			// Reloads the history, which also builds the submenus of the item just added; names
			// already present are only moved, not duplicated.
			LoadConfig();
		}

		private void RefreshReOpenMenuList () {
			MenuItem record;
			foreach (Component item in ReOpen.ComponentList) {
				record = item as MenuItem;
				if (record != null) {
					// Each submenu is rebuilt from scratch in history order, newest first.
					record.MenuItems.Clear();
					foreach (string itemInList in UsedFileList) {
						MenuItem newItem = new MenuItem();
						newItem.Text = itemInList;
						newItem.Click += new EventHandler(ReOpen.DoExecute);
						record.MenuItems.Add(record.MenuItems.Count, newItem);
					}
				}
			}
		}

		public void LoadConfig() {
			Profile profile = new Xml();
			string[] keyArray = profile.GetEntryNames(ReOpenSection);
			if (keyArray == null) return;
			// Walks the keys backwards because each Add puts its name in front; with keys 0, 1, 2
			// read as 2, 1, 0, the name under key 0 ends up first, matching the order SaveConfig
			// writes.
			for (int i=keyArray.Length-1; i>=0; i--) 
				UsedFileList.Add((string)profile.GetValue(ReOpenSection, keyArray[i]));
			RefreshReOpenMenuList();
		}
		public void SaveConfig() {
			Profile profile = new Xml();
			// Clearing the section first keeps keys left over from a longer earlier list from
			// surviving; names are then written under keys 0, 1, 2 and so on, newest first.
			profile.RemoveSection(ReOpenSection);
			int tempCount = 0;
			foreach (string item in UsedFileList)
				profile.SetValue(ReOpenSection, tempCount++.ToString(), item);
		}
	}
}
