/*
 * Links a user (Id_usu, Id_emp, Rol) to a risk text (Id_texto, Num_texto), with signing date and
 * hour strings and the Firma_con bytes.
 */
namespace AppGruas.Models
{
    public class LegalesRiesgoFirmaV2
    {
        #region Properties

        public int Id { get; set; }
        public int Id_usu { get; set; }
        public string Rol { get; set; }
        public int Id_texto { get; set; }
        public string Fecha_Firma { get; set; }
        public int Id_emp { get; set; }
        public string Hora_Firma { get; set; }
        public byte[] Firma_con { get; set; }
        public int Num_texto { get; set; }

        #endregion
    }
}
