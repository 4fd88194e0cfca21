/*
 * Holds the fixed codes and texts that the API's layers share: user type codes, email subjects and
 * the integer keys that pick an email kind, ticket state codes, parameter keys for each
 * environment, and paired numeric codes and messages for the errors the services report. Every
 * member is a const, so its value is compiled into each caller. Error codes are grouped by area in
 * thousands, while the common ones use HTTP-like numbers.
 */
namespace DRAVIRIO.Tickets.API
{
    public static class Constants
    {
        /// <summary>
        /// User type codes, each a three-letter string, so matching with ordinary string equality
        /// is exact and case-sensitive.
        /// </summary>
        public const string TYPE_ADM_GENERAL = "ADM";
        public const string TYPE_ADM_CLIENTE = "CLA";
        public const string TYPE_USER = "USR";
        public const string TYPE_SYSTEM = "SYS";

        /// <summary>
        /// Subject for the verification email; the member name is spelled SUBJET, so search for
        /// that spelling when tracing where it is used.
        /// </summary>
        public const string SUBJET_SEND_EMAIL = "Correo de verificacion DRAVIRIO.";

        public const string SUBJECT_START_CHANGE_PWD = "Código para recuperación de constraseña DRAVIRIO.";
        public const string SUBJECT_CHANGE_PWD = "Cambio de contraseña DRAVIRIO.";
        /// <summary>
        /// Contains the named brace placeholders {numero_ticket} and {dias_cierre}, not numeric
        /// indexes, so passing this text to string.Format as the format string would throw
        /// FormatException; the values have to be substituted by name.
        /// </summary>
        public const string SUBJECT_NOTICE_CLOSE_TICKET = "Sistema DRAVIRIO – Su ticket {numero_ticket} se cerrará dentro de {dias_cierre} días";
        public const string SUBJECT_TEST = "Sistema DRAVIRIO – Tickes – prueba de selector de entorno";
        
        /// <summary>
        /// Integer keys 0 to 4 that choose which email is built; giving a new kind the next free
        /// number keeps existing values stable, while reusing a number would make two kinds
        /// indistinguishable.
        /// </summary>
        public const int EMAIL_REGISTER_USER = 0;
        public const int EMAIL_START_CHANGE_PWD = 1;
        public const int EMAIL_CHANGE_PWD = 2;
        public const int EMAIL_NOTICE_CLOSE_TICKET = 3;
        public const int EMAIL_TEST = 4;
        
        /// <summary>
        /// Ticket state codes; only the pending and in-process states are named here.
        /// </summary>
        public const string TICKETS_STATE_PENDING = "PDT";
        public const string TICKETS_STATE_IN_PROCESS = "PRC";

        /// <summary>
        /// Keys of stored parameters, matched by these exact strings.
        /// </summary>
        public const string PARAMETER_CLOSETKT = "CIETKT";
        public const string PARAMETER_NOTICETKT = "ADVCTKT";

        /// <summary>
        /// One URL key per environment, in dev, QA and prod order, mirrored by the email-list keys
        /// below; adding an environment means adding a key to both groups.
        /// </summary>
        public const string PARAMETER_DEVURL= "DEVURL";
        public const string PARAMETER_QAURL = "QAURL";
        public const string PARAMETER_PRODURL = "PRODURL";

        public const string PARAMETER_DEVEMAILS = "DEVEMAILS";
        public const string PARAMETER_QAEMAILS = "QAEMAILS";
        public const string PARAMETER_PRODEMAILS = "PRODEMAILS";
    }



    /// <summary>
    /// Pairs each numeric code with a message by name, usually a ..._CODE with the matching
    /// ..._MESSAGE; clients branch on the code and show the message.
    /// </summary>
    public static class Errors
    {
        //COMMONS
        public const int ERR_CMN_NOT_FOUND_CODE = 401;
        public const string ERR_CMN_NOT_FOUND_MESSAGE = @"El registro solicitado no existe";
        public const int ERR_CMN_UNEXPECTED_CODE = 500;
        /// <summary>
        /// Ends with a colon and a space because UserController appends the exception's message
        /// directly after it in every catch block.
        /// </summary>
        public const string ERR_CMN_UNEXPECTED_MESSAGE = @"Error en servidor: ";
        /// <summary>
        /// Common codes use HTTP-like numbers (300, 401, 500), while the area codes below start at
        /// 1001, 2001, 3000, 4000, 5000 and 6000, so the two ranges do not collide.
        /// </summary>
        public const int ERR_INCOMPLETE_DATA_CODE = 300;
        public const string ERR_INCOMPLETE_DATA_MESSAGE = @"Faltan datos en la peticion";
        /// <summary>
        /// Shares the value 401 with ERR_CMN_NOT_FOUND_CODE, so only the message tells these two
        /// errors apart.
        /// </summary>
        public const int ERR_ENVIRONMENT_NOT_FOUND_CODE = 401;
        public const string ERR_ENVIRONMENT_NOT_FOUND_MESSAGE = @"La URL no coincide con ninguna configurada en el sistema.";


        //SESSION
        public const int ERR_SES_INVALID_LOGIN_CODE = 1001;
        public const string ERR_SES_INVALID_LOGIN_MESSAGE = @"Usuario o contraseña incorrectos.";
        public const int ERR_SES_INVALID_LOGOUT_CODE = 1002;
        public const string ERR_SES_INVALID_LOGOUT_MESSAGE = @"No se encontro la sesion.";
        public const int ERR_SES_INVALID_LOGIN_VERIF_CODE = 1003;
        public const string ERR_SES_INVALID_LOGIN_VERIF_MESSAGE = @"Verifique su email para verificar el usuario.";

        // USERS
        public const int ERR_REG_INVALID_PASS_CODE = 2001;
        public const string ERR_REG_INVALID_PASS_MESSAGE = @"Las claves no coinciden o no tiene la longitud adecuada";
        public const int ERR_CUIT_NOT_FOUND_CODE = 2002;
        public const string ERR_CUIT_NOT_FOUND_MESSAGE = @"El cuit no se encuentra registrado como cliente";
        public const int ERR_USER_REGISTRED_CODE = 2003;
        public const string ERR_USER_REGISTRED_MESSAGE = @"El email ya se encuentra registrado como usuario";
        public const int ERR_VERIFY_REGIS_CODE = 2004;
        public const string ERR_VERIFY_REGIS_MESSAGE = @"El codigo de verificacion no coincide";
        public const int ERR_VERIFY_ID_NOTFOUND_CODE = 2005;
        public const string ERR_VERIFY_ID_NOTFOUND_MESSAGE = @"No se encontro un usuario con ese ID";
        public const int ERR_USER_NO_PRIVILEGE_CODE = 2006;
        public const string ERR_USER_NO_PRIVILEGE_MESSAGE = @"Usuario sin privilegios";
        public const int ERR_DATA_NOTFOUND_CODE = 2007;
        public const string ERR_DATA_NOTFOUND_MESSAGE = @"No se encontraron registros";
        public const int ERR_DATA_INVALID_CODE = 2008;
        public const string ERR_DATA_INVALID_MESSAGE = @"Falta un campo obligatorio. ";
        /// <summary>
        /// The names of this pair do not follow the usual stem: ERR_REG_CANNOT_DELETE goes with
        /// ERR_DATA_DELETE_MESSAGE, and the three pairs after it are named the same way.
        /// </summary>
        public const int ERR_REG_CANNOT_DELETE = 2009;
        public const string ERR_DATA_DELETE_MESSAGE = @"El usuario no puede ser eliminado ya que posee tickets a su nombre.";
        public const int ERR_REG_INVALID_EMAIL = 2010;
        public const string ERR_DATA_INVALID_EMAIL = @"El email no se encuentra registrado como usuario";
        public const int ERR_REG_EXIST_ADMIN = 2011;
        public const string ERR_DATA_EXIST_ADMIN_MESSAGE = @"Ya existe un usuario administrador para este cliente.";
        public const int ERR_REG_EXIST_CLA_ADMIN = 2012;
        public const string ERR_DATA_EXIST_CLA_ADMIN_MESSAGE = @"El CUIT ingresado ya cuenta con un perfil administrador propio de la empresa. Contáctese con ese usuario para avanzar con el alta que usted desea realizar.";
        public const int ERR_REG_PROFILE = 2013;
        public const string ERR_DATA_PROFILE = @"El perfil es solamente accesible para los usuarios de tipo USR.";

        // KEYS
        public const int ERR_KEY_NOTFOUND_CODE = 3000;
        public const string ERR_KEY_NOTFOUND_MESSAGE = @"No se encontraron llaves para este cliente";
        public const int ERR_SYSTEMS_BEYKEY_NOTFOUND_CODE = 3001;
        public const string ERR_SYSTEMS_BEYKEY_NOTFOUND_MESSAGE = @"No se encontraron sistemas para la llave dada";
        public const int ERR_SYSTEMS_CLIENTID_NOTFOUND_CODE = 3002;
        public const string ERR_SYSTEMS_CLIENTID_NOTFOUND_MESSAGE = @"No se encontraron clientes para el id dado";
        public const int ERR_KEY_NOT_BELONGS_CLIENT_CODE = 3003;
        public const string ERR_KEY_NOT_BELONGS_CLIENT_MESSAGE = @"La llave brindada no pertenece al cliente seleccionado";
        public const int ERR_SYSTEM_NOT_BELONGS_CLIENT_CODE = 3004;
        public const string ERR_SYSTEM_NOT_BELONGS_CLIENT_MESSAGE = @"El sistema brindado no pertenece al cliente seleccionado";


        // FILES
        public const int ERR_FILE_EXIST_CODE = 4000;
        public const string ERR_FILE_EXIST_MESSAGE = @"El archivo ya existe";

        // MODULOS
        public const int ERR_MOD_NOTEXIST_CODE = 5000;
        public const string ERR_MOD_NOTEXIST_MESSAGE = @"No se encontraron MODULOS.";
        public const int ERR_MOD_INVALID_ID_CODE = 5001;
        public const string ERR_MOD_INVALID_ID_MESSAGE = @"El ID no es un numero valido.";

        // SURVEYS
        public const int ERR_SUR_INVALID_CHANNELS_CODE = 6000;
        /// <summary>
        /// Each survey message states the accepted input, an integer from 1 to 5 or at most 255
        /// characters for the comment; keep the text in step with whatever check returns these
        /// codes.
        /// </summary>
        public const string ERR_SUR_INVALID_CHANNELS_MESSAGE = @"El campo Canales debe contener un número entero entre 1 y 5.";
        public const int ERR_SUR_INVALID_INTERACTION_CODE = 6001;
        public const string ERR_SUR_INVALID_INTERACTION_MESSAGE = @"El campo Interacción debe contener un número entero entre 1 y 5.";
        public const int ERR_SUR_INVALID_RESOLUTION_TIME_CODE = 6002;
        public const string ERR_SUR_INVALID_RESOLUTION_TIME_MESSAGE = @"El campo Tiempos de Resolución debe contener un número entero entre 1 y 5.";
        public const int ERR_SUR_INVALID_SATISFACTION_CODE = 6003;
        public const string ERR_SUR_INVALID_SATISFACTION_MESSAGE = @"El campo Satisfacción debe contener un número entero entre 1 y 5.";
        public const int ERR_SUR_INVALID_COMMENT_CODE = 6004;
        public const string ERR_SUR_INVALID_COMMENT_MESSAGE = @"El campo Comentario debe contener como máximo 255 caracteres.";
    }
}
