/*
 * A Command binds one caption, one enabled state and a pair of handlers to any number of menu
 * items and controls. The constructor registers the command with a collection and wires each
 * component's Click to DoExecute. It then pushes the caption and enabled state to them all.
 * DoUpdate lets update handlers change the enabled state through a ref flag. A component that is
 * neither a MenuItem nor a Control throws when it is added or when state is pushed to it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace renriren.Command
{
    public class Command
    {
        private HandleExecute executeHandler;
        private HandleUpdate updateHandler;

        /// <summary>
        /// Setting this pushes the value to every listed component. It throws at the first
        /// unrecognised component, and the components before it keep the new value.
        /// </summary>
        public bool Enabled
        {
            set
            {
                fEnabled = value;
                foreach (Component component in ComponentList)
                {
                    if (component is MenuItem)
                        ((MenuItem)component).Enabled = fEnabled;
                    else
                    {
                        if (!(component is Control))
                            throw new Exception(string.Format("Component ({0}) is not recognised", component.ToString()));
                        ((Control)component).Enabled = fEnabled;
                    }
                }
            }
            get => fEnabled;
        }

        public string Caption
        {
            set
            {
                fCaption = value;
                foreach (Component component in ComponentList)
                {
                    if (component is MenuItem)
                        ((MenuItem)component).Text = fCaption;
                    else
                    {
                        if (!(component is Control))
                            throw new Exception(string.Format("Component ({0}) is not recognised", component.ToString()));
                        ((Control)component).Text = fCaption;
                    }
                }
            }
            get => fCaption;
        }

        public event HandleExecute OnExecute
        {
            // The synchronized accessors lock on the instance while the delegate is combined or
            // removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                executeHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                executeHandler -= value;
            }
        }

        public event HandleUpdate OnUpdate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                updateHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                updateHandler -= value;
            }
        }

        public void AddControl(Component item)
        {
            ComponentList.Add(item);
            InitialiseExecuteEvent(item);
        }

        /// <summary>
        /// The signature matches EventHandler so this can be attached to Click, and only the sender
        /// is passed on to the handlers.
        /// </summary>
        public void DoExecute(object sender, EventArgs e)
        {
            if (executeHandler != null)
                executeHandler(sender);
        }

        public void DoUpdate()
        {
            if (updateHandler == null)
                return;
            // With several handlers, each one sees the flag as the previous one left it. For
            // example, with fEnabled true and a handler that sets it false, Enabled = false
            // reaches every component. If the flag stays true, no component is touched.
            var enabled = fEnabled;
            updateHandler(ref enabled);
            if (enabled == fEnabled)
                return;
            Enabled = enabled;
        }

        private void InitialiseExecuteEvent(Component comp)
        {
            if (comp is MenuItem)
            {
                ((MenuItem)comp).Click += DoExecute;
                return;
            }
            if (comp is Control)
            {
                ((Control)comp).Click += DoExecute;
                return;
            }
            throw new Exception(string.Format("Component ({0}) is not recognised", comp.ToString()));
        }

        /// <summary>
        /// Components added straight to this list skip the Click wiring that AddControl performs.
        /// </summary>
        public ArrayList ComponentList = new ArrayList();
        private bool fEnabled = true;
        private string fCaption = "";

        public Command(string caption, CommandCollection CmdList, params Component[] list)
        {
            // The command is registered before its components. Caption and Enabled are applied
            // after all components are wired, so each one starts with the same text and the
            // default enabled state.
            CmdList.Add(this);
            foreach (Component comp in list)
                AddControl(comp);
            Caption = caption;
            Enabled = fEnabled;
        }

        public override string ToString() => fCaption;
    }
}
