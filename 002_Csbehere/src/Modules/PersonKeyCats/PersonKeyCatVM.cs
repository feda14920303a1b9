/*
 * View model for a single personkeycat entity. The item getter receives a CsbehereDbContext,
 * returns the entity with a flag, and is handed unchanged to ItemVMBaseNew. TabTitle is always
 * empty.
 */
using System;
using CSBeHereEFModel;
using Lantavex.Base;
using System.Windows;
namespace Csbehere.Modules.PersonKeyCats
{
    class PersonKeyCatVM : ItemVMBaseNew<personkeycat, SimpleEntityFactory<personkeycat>>
    {
        public PersonKeyCatVM(Func<CsbehereDbContext, (personkeycat, bool)> itemgetter) : base(itemgetter)
        {
        }

        public override string TabTitle
        {
            get
            {
                return "";
            }
        }
    }
}
