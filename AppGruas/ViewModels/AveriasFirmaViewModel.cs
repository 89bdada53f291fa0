/*
 * Fills the read-only fields of a signing screen for one averia picked by its Id. These are the
 * category, the delivery kilometres, the vehicle number and plate, and the logged-in user's name
 * and NIF. The constructor starts FillBindFields without awaiting it, so the fields arrive after
 * construction. The save and cancel buttons turn on only after every lookup has finished. Data
 * comes from App.BRIDGE_AVERIAS, the vehicle list held in App and the login response in
 * App.BRIDGE_LOGIN.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using System;
using System.Reflection;

namespace AppGruas.ViewModels
{
    public class AveriasFirmaViewModel : BaseViewModel
    {
        #region Atributos
        private string vehiculoText;
        private string tipoAveriaText;
        private string kmEntregaText;
        private string usuarioNombreText;
        private string usuarioNifText;
        private bool isEnableButtonSave;
        private bool isEnableButtonCancel;
        #endregion
        #region Binding
        public string VehiculoText_Bind
        {
            get { return vehiculoText; }
            set { SetValue(ref vehiculoText, value); }
        }
        public string TipoAveriaText_Bind
        {
            get { return tipoAveriaText; }
            set { SetValue(ref tipoAveriaText, value); }
        }
        public string KmEntregaText_Bind
        {
            get { return kmEntregaText; }
            set { SetValue(ref kmEntregaText, value); }
        }
        public bool IsEnableButtonSave_Bind
        {
            get { return isEnableButtonSave; }
            set { SetValue(ref isEnableButtonSave, value); }
        }
        public bool IsEnableButtonCancel_Bind
        {
            get { return isEnableButtonCancel; }
            set { SetValue(ref isEnableButtonCancel, value); }
        }
        public string UsuarioNombreText_Bind
        {
            get { return usuarioNombreText; }
            set { SetValue(ref usuarioNombreText, value); }
        }
        public string UsuarioNifText_Bind
        {
            get { return usuarioNifText; }
            set { SetValue(ref usuarioNifText, value); }
        }
        #endregion
        #region Constructores
        public AveriasFirmaViewModel(AveriaV2 objObservable)
        {
            // FillBindFields is async void, so the constructor returns before any field is filled;
            // only the Id of the passed object is used.
            FillBindFields(objObservable.Id);
        }
        #endregion
        #region Metodos
        private async void FillBindFields(int id)
        {
            try
            {
                // After this lookup by id, the record is read back from App.BRIDGE_AVERIAS.Averia,
                // and the later steps work on that shared object.
                App.BRIDGE_AVERIAS.GetObjAveriaFromList(id);
                // A missing record, or one whose Estado is "4", is logged, and execution then goes
                // on to the category lookup.
                if (App.BRIDGE_AVERIAS.Averia == null || App.BRIDGE_AVERIAS.Averia.Estado.Equals("4"))
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nError al obtener datos de la Avería", "Error al obtener datos de la Avería");
                }
                AveriaCategoriaV2 objCategoria = App.BRIDGE_AVERIAS.GetObjAveriaCategoriaFromList(App.BRIDGE_AVERIAS.Averia.Id_cat);
                if(objCategoria == null)
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nError al obtener datos de la categoría de la Avería", "Error al obtener datos de la Avería");
                }
                TipoAveriaText_Bind = objCategoria.Categoria;
                // Shows Km_entrega, the delivery reading, with group separators from the current
                // culture.
                KmEntregaText_Bind = App.BRIDGE_AVERIAS.Averia.Km_entrega.ToString("N0");
                // The vehicle list is reloaded and awaited before the lookup by Id_veh, so
                // GetObjVehiculoV2 searches the freshly loaded list.
                await App.CargaLista_VehiculoV2();
                VehiculoV2 objVehiculo = App.GetObjVehiculoV2(App.BRIDGE_AVERIAS.Averia.Id_veh);
                if(objVehiculo == null)
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nError al obtener datos del Vehículo", "Error al obtener datos del Vehículo");
                }
                VehiculoText_Bind = MyUtil.FormatToZero(objVehiculo.Numero, 3) + " - " + objVehiculo.Matricula;
                // The name and NIF come from the logged-in user, not from the conductor stored on
                // the averia.
                UsuarioNombreText_Bind = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Nombre + " " + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Apellidos;
                UsuarioNifText_Bind = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Nif;
                // These lines are reached only when nothing above throws; after an exception both
                // buttons keep their default value of false.
                IsEnableButtonSave_Bind = true;
                IsEnableButtonCancel_Bind = true;
            }
            catch(Exception exc)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al obtener datos de la Avería");
            }
        }
        #endregion
    }
}
