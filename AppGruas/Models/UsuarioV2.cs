/*
 * User account holding identity, contact and address strings, numeric links such as Id_veh, Id_emp
 * and the photo and signature ids, and an Anulado byte. Clone returns an independent copy of all
 * of these values.
 */
namespace AppGruas.Models
{
    public class UsuarioV2
    {
        #region Properties

        public int Id { get; set; }
        public string Username { get; set; }
        public string Rol { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Nif { get; set; }
        public string Fecha_nacimiento { get; set; }
        public string Telefono { get; set; }
        public string Telefono_fijo { get; set; }
        public string Email { get; set; }
        public string Email_terminal { get; set; }
        public string App { get; set; }
        public string App_movil { get; set; }
        public int Id_veh { get; set; }
        public int Id_emp { get; set; }
        public string Codigo_usuario { get; set; }
        public string Calle { get; set; }
        public string Numero { get; set; }
        public string Cp { get; set; }
        public string Poblacion { get; set; }
        public int Id_bin_foto { get; set; }
        public int Id_bin_firma { get; set; }
        public int Id_periodo_emp { get; set; }
        public int Id_tel_movimiento { get; set; }
        public byte Anulado { get; set; }

        #endregion

        #region Methods

        // Clonar
        public UsuarioV2 Clone()
        {
            // MemberwiseClone makes a shallow copy. Every member here is an int, a byte or an
            // immutable string, so edits to the clone never reach the original.
            return (UsuarioV2)this.MemberwiseClone();
        }

        #endregion
    }
}
