/*
 * Typed list of Command objects whose Update asks each stored command to refresh itself through
 * DoUpdate.
 */
using System.Collections;

namespace renriren.Command {
	public class CommandCollection : ArrayList {
		public new Command this[int index] {
			get {
				return base[index] as Command;
			}
		}
		public void Add(Command c) {
			base.Add(c);
		}
		public void Update() {
			foreach (Command item in this)
				item.DoUpdate();
		}
	}
}
