/*
 * Holds one shared set of view model references that screens reach through GetInstance, plus a
 * bindable page title. The list pages, for example, use its MenuVM to refresh menu data before
 * going back.
 */
namespace AppGruas.ViewModels
{
    public class GlobalViewModel : BaseViewModel
    {

        private string globalTitlePage;
        public AveriasFirmaViewModel AveriasFirmaVM { get; set; }
        public AveriasViewModel AveriasVM { get; set; }
        public AveriasAltaViewModel AveriasAltaVM { get; set; }
        public AveriasFotoViewModel AveriasFotoVM { get; set; }
        public MenuViewModel MenuVM { get; set; }
        public VehiculoSelectedViewModel VehiculoSelectedVM { get; set; }
        public EpisViewModel EpisVM { get; set; }
        public EpisFirmaViewModel EpisFirmaVM { get; set; }
        public CuadernoViewModel CuadernoVM { get; set; }
        public CuadernoFirmaViewModel CuadernoFirmaVM { get; set; }
        public ProcedimientosViewModel ProcedimientosVM { get; set; }
        public LegalesCircularEnvioViewModel LegalesCircularEnvioVM { get; set; }
        public LegalesCircularFirmaViewModel LegalesCircularFirmaVM { get; set; }
        public VideoCheckViewModel VideoCheckVM { get; set; }

        /// <summary>
        /// Assigned by every constructor call, so GetInstance returns the GlobalViewModel created
        /// most recently.
        /// </summary>
        static GlobalViewModel instance;

        public string GlobalTitlePage_Bind
        {
            get { return this.globalTitlePage; }
            set { SetValue(ref this.globalTitlePage, value); }
        }


        public GlobalViewModel()
        {
            instance = this;
        }

        /// <summary>
        /// Devuelve la instancia actual de la clase
        /// </summary>
        public static GlobalViewModel GetInstance()
        {
            // When no instance exists yet, the new object's constructor stores itself in instance,
            // so later calls return that same object. Its view model properties stay null until
            // something assigns them.
            return instance ?? new GlobalViewModel(); //si instance es nulo asigna new GlobalViewModel()
        }

    }
}
