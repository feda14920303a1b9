/*
 * View model for the shift enumerator tab, adding to ShiftEnumeratorBase a fixed tab title and one
 * context button whose command calls refreshFilter from the base class.
 */
using MilaLio.Modules;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using System.Collections.Generic;
using System.Windows.Input;

namespace Csbehere.Modules.ShiftEnumerator
{

    public sealed class ShiftEnumeratorVM
        : ShiftEnumeratorBase, IHasContextButtons
    {

        private Lantavex.UI.Generic.RelayCommand<object> _displayResultsCommand;
        public Lantavex.UI.Generic.RelayCommand<object> DisplayResultsCommand
        {
            get
            {
                // Created on first read and reused afterwards, so the context button and any
                // binding to this property share one command instance.
                return _displayResultsCommand
                    ?? (_displayResultsCommand = new RelayCommand<object>(obj => refreshFilter()));
            }
        }

        public string TabTitle
        {
            get { return "Výčet směn"; }
        }

        private IEnumerable<ButtonData> _contextButtons;
        public IEnumerable<ButtonData> ContextButtons
        {
            get
            {
                // Built on first read. The drawing is looked up in the application resources at
                // that moment, so Application.Current must exist and hold DG_Refresh, otherwise
                // FindResource throws.
                return _contextButtons ?? (_contextButtons = new ButtonData[]
                {
                    new ButtonData
                    {
                        Command = DisplayResultsCommand,
                        Label = "Aktualizovat",
                        Drawing= (System.Windows.Media.Drawing) System.Windows.Application.Current.FindResource("DG_Refresh"),
                        Key= Key.F5
                    }
                });
            }
        }

        public ShiftEnumeratorVM()
            : base() { }
    }
}
