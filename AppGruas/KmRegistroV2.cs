/*
 * Carries one odometer reading: vehicle, user, kilometres, the date and time kept as strings, and
 * an Origen text.
 */
namespace AppGruas
{
    public class KmRegistroV2
    {
        public int Id_KmReg { get; set; }
        public int Id_veh { get; set; }
        public int Id_usu { get; set; }
        public int Kms { get; set; }
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public string Origen { get; set; }
    }
}
