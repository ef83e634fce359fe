/*
 * When a list binding exists, fills it with every seat's thrown stones in seat order, but only in
 * twin mode for the local seat; otherwise plays the close animation.
 */
using System.Collections.Generic;
using Calrario.Model;
using Calrario.Module;
using Velleza;

namespace Taltetro.Table
{
    public class AllThrownStones : ListModule
    {
        /// <summary>
        /// Read and cast once, when the type is initialized. It keeps the model present at that
        /// time and throws if that model is not a TaltetroTableModel.
        /// </summary>
        private static readonly TaltetroTableModel _tableModel = (TaltetroTableModel)GlobalModel.tableModel;

        public override void Init()
        {
            base.Init();
            SetupListBinding();

            if (ListBinding != null)
            {
                SetupData();
            }
        }
        
        private void SetupData()
        {
            if (!_tableModel.IsTwinMode(GlobalModel.tableModel.mySeat))
            {
                Animation = "ThrownClose";
                return;
            }
            
            List<int> all = new List<int>();
            for (int i = 0; i < _tableModel.seats.Count; i++)
            {
                all.AddRange(_tableModel.GetThrownStones(i));
            }

            ListBinding.Value = all;
        }
    }
}
