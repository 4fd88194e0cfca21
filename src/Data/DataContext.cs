/*
 * Maps a set of entity classes onto an existing SQL Server schema through Entity Framework Core.
 * Each context instance gets its connection string from the application's settings in
 * OnConfiguring. OnModelCreating ties every mapped class to a table and renames its properties to
 * the database's column names. The DbSet properties are the entry points for queries and change
 * tracking. Configuring WebCalificacion in OnModelCreating also puts it in the model, though no
 * DbSet exposes it. No relationships or keys are declared here, so keys come from EF conventions
 * or from the model classes themselves.
 */
using DRAVIRIO.Tickets.API.Models.Data;
using Microsoft.EntityFrameworkCore;

namespace DRAVIRIO.Tickets.API.Data
{
    /// <summary>
    /// A unit of work over these tables: each instance tracks the entities it loads or adds, and
    /// changes reach the database only when SaveChanges is called. A DbContext is not thread-safe,
    /// so one instance should serve one operation rather than be shared across threads.
    /// </summary>
    public class DataContext : DbContext
    {
        /// <summary>
        /// Takes no DbContextOptions, so all provider and connection settings come from
        /// OnConfiguring; new DataContext() is enough to get a context pointed at SQL Server.
        /// </summary>
        public DataContext() 
        {
        }
        /// <summary>
        /// EF Core calls this when the instance first needs its configuration, not in the
        /// constructor. A missing or wrong connection string therefore shows up on the first query
        /// or save, not when the context is created.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The key must match the settings entry exactly. The value is handed unchanged to the
            // SQL Server provider, so it must be a complete SQL Server connection string.
            string connectionString = ConfigurationManager.AppSetting["ConnectionString"];
            optionsBuilder.UseSqlServer(connectionString);
            base.OnConfiguring(optionsBuilder);
        }
        /// <summary>
        /// Each DbSet exposes one mapped class for LINQ queries, Add and Remove. The table behind
        /// it is the one named by ToTable in OnModelCreating, not the property name.
        /// </summary>
        public DbSet<WebUsuario> WebUsuarios { get; set; }
        public DbSet<WebSession> WebSessions { get; set; }
        public DbSet<WebRole> WebRoles { get; set; }
        /// <summary>
        /// Cliente and QSACRMCliente are separate entities over separate tables (Cliente and
        /// QSACRM_Cliente), both of which carry a column named Regis_Cli.
        /// </summary>
        public DbSet<Cliente> Cliente { get; set; }
        public DbSet<QSACRMCliente> QSACRMCliente { get; set; }
        public DbSet<QSACRMClienteLlave> QSACRMClienteLlave { get; set; }
        public DbSet<QSACRMSistema> QSACRMSistema { get; set; }
        public DbSet<QSACRMClienteSistema> QSACRMClienteSistema{ get; set; }
        /// <summary>
        /// Header and detail are separate sets; a detail row holds its header's Regis_QSACRMTktCab
        /// as a plain value, so details for a header are found by filtering on that value.
        /// </summary>
        public DbSet<QSACRMTicketCab> QSACRMTicketCab { get; set; }
        public DbSet<QSACRMTicketDet> QSACRMTicketDet { get; set; }
        public DbSet<Usuario> Usuario { get; set; }
        /// <summary>
        /// WebTicket here and WebTickets below expose the same entity type. Both query and track
        /// the same QSACRM_web_Tickets table inside one context, and an entity added through either
        /// is written by the same SaveChanges.
        /// </summary>
        public DbSet<WebTicket> WebTicket { get; set; }
        public DbSet<WebNovedad> WebNovedad { get; set; }
        public DbSet<WebParametro> WebParametro { get; set; }
        public DbSet<ClienteCalificacion> ClienteCalificacion { get; set; }
        public DbSet<QSACRMModulo> QSACRMModulo { get; set; }
        public DbSet<QSACRMClienteModulo> QSACRMClienteModulo { get; set; }
        public DbSet<QSACRMClienteContacto> QSACRMClienteContacto { get; set; }
        public DbSet<QSACRMAbono> QSACRMAbono { get; set; }
        public DbSet<QSACRMTicketEstado> QSACRMTicketEstado { get; set; }
        public DbSet<QSACRMTicketTarea> QSACRMTicketTarea { get; set; }
        public DbSet<WebCelularPais> WebCelularPaises { get; set; }
        public DbSet<WebTicket> WebTickets { get; set; }



        /// <summary>
        /// EF Core runs this once per context type and caches the model, so edits here take effect
        /// for the whole application, not per instance. Each Entity&lt;T&gt;() call returns the
        /// builder for the same type, so the repeated calls accumulate into one configuration, and
        /// their order within a region does not matter. Properties not listed keep EF's default
        /// mapping to a column named like the property, so a new property on a class needs a
        /// matching column, a mapping or an Ignore call.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            #region WebUsuario           
            // Id becomes the primary key by EF convention unless the class declares another key.
            // The web tables use lowercase snake_case columns, unlike the Regis_ style of the
            // other QSACRM_ tables.
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Id)
                .HasColumnName("id");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Nombre)
                .HasColumnName("nombre");
            // The property reads and writes the pwd column as is; nothing in this mapping converts
            // the value on the way in or out.
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Password)
                .HasColumnName("pwd");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Email)
                .HasColumnName("email");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Apellido)
                .HasColumnName("apellido");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.Celular)
                .HasColumnName("celular");
            // cliente_id and rol_id are plain scalar columns. No relationship to a client or a
            // WebRole is declared, so loading a user loads no role, and any join has to be written
            // in the query.
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.ClienteId)
                .HasColumnName("cliente_id");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.RoleId)
                .HasColumnName("rol_id");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.VerifCode)
                .HasColumnName("verif_code");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.VerifTime)
                .HasColumnName("verif_time");
            modelBuilder.Entity<WebUsuario>()
                .Property(x => x.CelularPais)
                .HasColumnName("celular_pais");
            // Without ToTable, EF Core would name the table after the DbSet property, here
            // WebUsuarios, which would not match the database.
            modelBuilder.Entity<WebUsuario>().ToTable("QSACRM_web_Usuarios");
            #endregion

            #region WebSession

            // Id is the key by convention. A session links to a user only through the value stored
            // in usuario_id, since no relationship is configured.
            modelBuilder.Entity<WebSession>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebSession>()
                .Property(x => x.Tipo)
                .HasColumnName("tipo");
            modelBuilder.Entity<WebSession>()
                .Property(x => x.UsuarioId)
                .HasColumnName("usuario_id");
            modelBuilder.Entity<WebSession>()
                .Property(x => x.Email)
                .HasColumnName("email");
            modelBuilder.Entity<WebSession>()
                .Property(x => x.SessionId)
                .HasColumnName("sessionid");
            modelBuilder.Entity<WebSession>()
                .Property(x => x.DtCreated)
                .HasColumnName("dt_created");
            // These are ordinary columns and no query filter is set in this model, so rows with
            // dt_deleted filled are still returned unless a query excludes them itself.
            modelBuilder.Entity<WebSession>()
                .Property(x => x.DtDeleted)
                .HasColumnName("dt_deleted");
            modelBuilder.Entity<WebSession>().ToTable("QSACRM_web_Sesiones");
            #endregion

            #region WebRole

            // Id is the key by convention, and the table holds only id, codigo and nombre as
            // mapped columns.
            modelBuilder.Entity<WebRole>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebRole>()
                .Property(x => x.Codigo)
                .HasColumnName("codigo");
            modelBuilder.Entity<WebRole>()
                .Property(x => x.Nombre)
                .HasColumnName("nombre");
            modelBuilder.Entity<WebRole>().ToTable("QSACRM_web_Roles");
            #endregion

            #region Cliente

            // Only RegisCli and RegisCliCali differ from their column names (Regis_Cli,
            // Regis_CliCali). The other four calls restate EF's default mapping, but they keep the
            // column names fixed if a property is renamed.
            modelBuilder.Entity<Cliente>()
              .Property(x => x.CuitCli)
              .HasColumnName("CuitCli");
            modelBuilder.Entity<Cliente>()
                .Property(x => x.RegisCli)
                .HasColumnName("Regis_Cli");
            modelBuilder.Entity<Cliente>()
                .Property(x => x.RazonSocialCli)
                .HasColumnName("RazonSocialCli");
            // The column name Regis_CliCali also appears on ClienteCalificacion and QSACRMAbono,
            // so rows of these tables can be matched on that value in queries.
            modelBuilder.Entity<Cliente>()
                .Property(x => x.RegisCliCali)
                .HasColumnName("Regis_CliCali");
            modelBuilder.Entity<Cliente>()
                .Property(x => x.CodigoCli)
                .HasColumnName("CodigoCli");
            modelBuilder.Entity<Cliente>()
                .Property(x => x.RazonSocialBusCli)
                .HasColumnName("RazonSocialBusCli");
            modelBuilder.Entity<Cliente>().ToTable("Cliente");
            #endregion

            #region QSACRMCliente

            // The table is QSACRM_Cliente, distinct from Cliente, even though both tables have a
            // Regis_Cli column.
            modelBuilder.Entity<QSACRMCliente>()
              .Property(x => x.RegisCli)
              .HasColumnName("Regis_Cli");
            modelBuilder.Entity<QSACRMCliente>()
                .Property(x => x.RegisQSACRMCli)
                .HasColumnName("Regis_QSACRMCli");
            // A plain numeric column; nothing in this mapping limits, counts or updates it.
            modelBuilder.Entity<QSACRMCliente>()
                .Property(x => x.CantConsultasQSACRMCli)
                .HasColumnName("CantConsultas_QSACRMCli");
            modelBuilder.Entity<QSACRMCliente>()
                .Property(x => x.RazSocialBusQSACRMCli)
                .HasColumnName("RazSocialBus_QSACRMCli");
            modelBuilder.Entity<QSACRMCliente>().ToTable("QSACRM_Cliente");
            # endregion

            #region QSACRMClienteContacto

            // Property names already equal their column names here, so these calls only pin the
            // names against later property renames.
            modelBuilder.Entity<QSACRMClienteContacto>()
              .Property(x => x.Regis_QSACRMCliCont)
              .HasColumnName("Regis_QSACRMCliCont");
            modelBuilder.Entity<QSACRMClienteContacto>()
                .Property(x => x.Regis_QSACRMCli)
                .HasColumnName("Regis_QSACRMCli");
            modelBuilder.Entity<QSACRMClienteContacto>()
                .Property(x => x.Nombre_QSACRMCliCont)
                .HasColumnName("Nombre_QSACRMCliCont");
            modelBuilder.Entity<QSACRMClienteContacto>()
                .Property(x => x.Email_QSACRMCliCont)
                .HasColumnName("Email_QSACRMCliCont");
            modelBuilder.Entity<QSACRMClienteContacto>()
                .Property(x => x.Interno_QSACRMCliCont)
                .HasColumnName("Interno_QSACRMCliCont");
            // The link from a contact to a web user is a plain value in ID_QSACRMWebUsu, with no
            // relationship or cascade behind it.
            modelBuilder.Entity<QSACRMClienteContacto>()
                .Property(x => x.ID_QSACRMWebUsu)
                .HasColumnName("ID_QSACRMWebUsu");
            modelBuilder.Entity<QSACRMClienteContacto>().ToTable("QSACRM_ClienteContacto");
            #endregion

            #region QSACRMClienteLlave

                       // NroLlave_QSACRMCliLlav and Regis_QSACRMCliLlav are distinct columns. The
                       // Regis_ name also appears in QSACRM_ClienteSistema and
                       // QSACRM_ClienteModulo, which hold it as a plain value.
                       modelBuilder.Entity<QSACRMClienteLlave>()
                         .Property(x => x.NroLlaveQSACRMCliLlav)
                         .HasColumnName("NroLlave_QSACRMCliLlav");
                       modelBuilder.Entity<QSACRMClienteLlave>()
                           .Property(x => x.RegisQSACRMCliLlav)
                           .HasColumnName("Regis_QSACRMCliLlav");
                       modelBuilder.Entity<QSACRMClienteLlave>()
                           .Property(x => x.RegisQSACRMCli)
                           .HasColumnName("Regis_QSACRMCli");
                       // The flag is an ordinary column; no filter hides inactive rows, so callers
                       // must test it themselves.
                       modelBuilder.Entity<QSACRMClienteLlave>()
                           .Property(x => x.ActivaQSACRMCliLlav)
                           .HasColumnName("Activa_QSACRMCliLlav");
            modelBuilder.Entity<QSACRMClienteLlave>().ToTable("QSACRM_ClienteLlave");
            #endregion

            #region QSACRMSistema

            // Because the property is named Id, EF convention makes it the key unless the class
            // says otherwise. LINQ uses Id, while SQL sees Regis_QSACRMSis.
            modelBuilder.Entity<QSACRMSistema>()
              .Property(x => x.Id)
              .HasColumnName("Regis_QSACRMSis");
            modelBuilder.Entity<QSACRMSistema>()
                .Property(x => x.Descripcion)
                .HasColumnName("Descripcion_QSACRMSis");
            modelBuilder.Entity<QSACRMSistema>()
                .Property(x => x.Tipo)
                .HasColumnName("Tipo_QSACRMSis");
            modelBuilder.Entity<QSACRMSistema>()
                .Property(x => x.Sistema_QSACRMSis)
                .HasColumnName("Sistema_QSACRMSis");
            modelBuilder.Entity<QSACRMSistema>().ToTable("QSACRM_Sistema");
            #endregion

            #region QSACRMClienteSistema

            // Holds system, key and client reference values as plain columns. No relationship is
            // configured, so nothing here keeps them in step with the rows they name or removes
            // them when those rows go.
            modelBuilder.Entity<QSACRMClienteSistema>()
              .Property(x => x.RegisQSACRMCliSis)
              .HasColumnName("Regis_QSACRMCliSis");
            modelBuilder.Entity<QSACRMClienteSistema>()
                .Property(x => x.RegisQSACRMSis)
                .HasColumnName("Regis_QSACRMSis");
            modelBuilder.Entity<QSACRMClienteSistema>()
                .Property(x => x.RegisQSACRMCliLlav)
                .HasColumnName("Regis_QSACRMCliLlav");
            modelBuilder.Entity<QSACRMClienteSistema>()
                .Property(x => x.RegisQSACRMCli)
                .HasColumnName("Regis_QSACRMCli");
            modelBuilder.Entity<QSACRMClienteSistema>()
                .Property(x => x.ActivoQSACRMCliSis)
                .HasColumnName("Activo_QSACRMCliSis");
            modelBuilder.Entity<QSACRMClienteSistema>().ToTable("QSACRM_ClienteSistema");

            #endregion

            #region QSACRMTicketCab

            // Regis_QSACRMTktEstado and Regis_QSACRMTktTar share their names with the columns of
            // QSACRM_TicketEstado and QSACRM_TicketTarea, and QSACRM_TicketDet repeats both. The
            // header and each detail row can therefore carry a state and a task value of their
            // own.
            modelBuilder.Entity<QSACRMTicketCab>()
              .Property(x => x.Regis_QSACRMTktCab)
              .HasColumnName("Regis_QSACRMTktCab");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.FechaInicio_QSACRMTktCab)
                .HasColumnName("FechaInicio_QSACRMTktCab");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.FechaCierre_QSACRMTktCab)
                .HasColumnName("FechaCierre_QSACRMTktCab");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.Numero_QSACRMTktCab)
                .HasColumnName("Numero_QSACRMTktCab");
            // PIN_WT is mapped under its own name. The web ticket keeps a separate pin column in
            // QSACRM_web_Tickets, and nothing in this mapping ties the two together.
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.PIN_WT)
                .HasColumnName("PIN_WT");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.Regis_QSACRMTktEstado)
                .HasColumnName("Regis_QSACRMTktEstado");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.Regis_QSACRMTktTar)
                .HasColumnName("Regis_QSACRMTktTar");
            // Cerrado and FechaCierre_QSACRMTktCab are separate columns, so setting one does not
            // set the other.
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.Cerrado)
                .HasColumnName("Cerrado");
            modelBuilder.Entity<QSACRMTicketCab>()
                .Property(x => x.RegisQSACRMCli)
                .HasColumnName("Regis_QSACRMCli");
            modelBuilder.Entity<QSACRMTicketCab>().ToTable("QSACRM_TicketCab");
            #endregion

            #region QSACRMTicketDet

            // Each detail row names its header through Regis_QSACRMTktCab. Respuesta, RespHTML and
            // RespWebHTML are three separately mapped columns, so writing one leaves the others
            // unchanged.
            modelBuilder.Entity<QSACRMTicketDet>()
              .Property(x => x.Regis_QSACRMTktDet)
              .HasColumnName("Regis_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.Regis_QSACRMTktCab)
                .HasColumnName("Regis_QSACRMTktCab");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.FechaResp_QSACRMTktDet)
                .HasColumnName("FechaResp_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.Respuesta_QSACRMTktDet)
                .HasColumnName("Respuesta_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.RegisAtendio_Usu)
                .HasColumnName("RegisAtendio_Usu");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.RespHTML_QSACRMTktDet)
                .HasColumnName("RespHTML_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.Regis_QSACRMTktTar)
                .HasColumnName("Regis_QSACRMTktTar");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.RespWebHTML_QSACRMTktDet)
                .HasColumnName("RespWebHTML_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.Regis_QSACRMTktEstado)
                .HasColumnName("Regis_QSACRMTktEstado");
            // The property name drops the underscore that the column SenCumplido_QSACRMTktDet has,
            // so this rename is required for the column to be found.
            modelBuilder.Entity<QSACRMTicketDet>()
                .Property(x => x.SenCumplidoQSACRMTktDet)
                .HasColumnName("SenCumplido_QSACRMTktDet");
            modelBuilder.Entity<QSACRMTicketDet>().ToTable("QSACRM_TicketDet");
            #endregion

            #region Usuario

            // Only two properties are mapped explicitly, and the class maps to the Usuarios table,
            // not to a table named after the Usuario set.
            modelBuilder.Entity<Usuario>()
              .Property(x => x.Regis_Usu)
              .HasColumnName("Regis_Usu");
            modelBuilder.Entity<Usuario>()
                .Property(x => x.MailNombre_Usu)
                .HasColumnName("MailNombre_Usu");
            modelBuilder.Entity<Usuario>().ToTable("Usuarios");
            #endregion

            #region WebTicket               
            // Id is the key by convention. parent_id, usuario_id and the other id columns are
            // plain values with no relationship configured.
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Id)
                .HasColumnName("id");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.UsuarioId)
                .HasColumnName("usuario_id");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Llave)
                .HasColumnName("llave");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.SisId)
                .HasColumnName("sis_id");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.SisDesc)
                .HasColumnName("sis_desc");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Pin)
                .HasColumnName("pin");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Asunto)
                .HasColumnName("asunto");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Texto)
                .HasColumnName("texto");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.ZipPwd)
                .HasColumnName("zip_pwd");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.Leido)
                .HasColumnName("leido");
            // UltimaRespuesta, Estado and Numero_QSACRMTktCab have no columns in
            // QSACRM_web_Tickets. EF neither reads nor writes them, so after a query they hold
            // only what the class initializes until other code sets them, and values put in them
            // are not saved.
            modelBuilder.Entity<WebTicket>()
                .Ignore(x => x.UltimaRespuesta);
            modelBuilder.Entity<WebTicket>()
                .Ignore(x => x.Estado);
            // Numero_QSACRMTktCab is a real column of QSACRM_TicketCab but not of this table.
            // Without this Ignore, convention would map it to a column of that name here, and
            // queries on web tickets would fail on the missing column.
            modelBuilder.Entity<WebTicket>()
                .Ignore(x => x.Numero_QSACRMTktCab);
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.DtCreated)
                .HasColumnName("dt_created");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.DtDeleted)
                .HasColumnName("dt_deleted");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.ParentId)
                .HasColumnName("parent_id");
            // The module id and its description are both columns of the ticket row. The stored
            // mod_desc is whatever was written with the ticket, not a lookup into QSACRM_Modulo,
            // and the same holds for sis_id and sis_desc.
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.ModuloId)
                .HasColumnName("mod_id");
            modelBuilder.Entity<WebTicket>()
                .Property(x => x.ModuloDesc)
                .HasColumnName("mod_desc");
            modelBuilder.Entity<WebTicket>().ToTable("QSACRM_web_Tickets");


            #endregion

            #region WebNovedad
            // Id is the key by convention, and the table is QSACRM_web_Novedades.
            modelBuilder.Entity<WebNovedad>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.Titulo)
                .HasColumnName("titulo");
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.Texto)
                .HasColumnName("texto");
            // Vencimiento is only stored. No filter in this model drops expired rows, so queries
            // must compare it themselves.
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.Vencimiento)
                .HasColumnName("vencimiento");
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.Leida)
                .HasColumnName("leida");
            // Nuevo is not stored; it holds only what code assigns after loading, and the
            // persisted flag is Leida.
            modelBuilder.Entity<WebNovedad>()
                .Ignore(x => x.Nuevo);
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.DtCreated)
                .HasColumnName("dt_created");
            modelBuilder.Entity<WebNovedad>()
                .Property(x => x.DtDeleted)
                .HasColumnName("dt_deleted");
            modelBuilder.Entity<WebNovedad>().ToTable("QSACRM_web_Novedades");

            #endregion

            #region WebParametro
            // Id is the key by convention. Codigo, Nombre and Valor are free columns; nothing here
            // enforces a unique codigo.
            modelBuilder.Entity<WebParametro>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebParametro>()
                .Property(x => x.Codigo)
                .HasColumnName("codigo");
            modelBuilder.Entity<WebParametro>()
                .Property(x => x.Nombre)
                .HasColumnName("nombre");
            modelBuilder.Entity<WebParametro>()
                .Property(x => x.Valor)
                .HasColumnName("valor");
            modelBuilder.Entity<WebParametro>().ToTable("QSACRM_web_Parametros");
            
            #endregion

            #region ClienteCalificacion

            // RegisCliCali maps to Regis_CliCali, the same column name Cliente and QSACRMAbono
            // use.
            modelBuilder.Entity<ClienteCalificacion>()
              .Property(x => x.RegisCliCali)
              .HasColumnName("Regis_CliCali");
            modelBuilder.Entity<ClienteCalificacion>()
                .Property(x => x.CodigoCliCali)
                .HasColumnName("CodigoCliCali");
            // The column is DescrCliCali, one letter shorter than the property name DescriCliCali,
            // so this mapping must stay if the property keeps its name.
            modelBuilder.Entity<ClienteCalificacion>()
                .Property(x => x.DescriCliCali)
                .HasColumnName("DescrCliCali");
            modelBuilder.Entity<ClienteCalificacion>()
                .Property(x => x.AbrevCliCali)
                .HasColumnName("AbrevCliCali");
            modelBuilder.Entity<ClienteCalificacion>().ToTable("ClienteCalificacion");
            #endregion

            #region QSACRMModulo

            // Sistema_QSACRMMod and Index_QSACRMMod are plain columns with no relationship to
            // QSACRM_Sistema.
            modelBuilder.Entity<QSACRMModulo>()
              .Property(x => x.RegisQSACRMMod)
              .HasColumnName("Regis_QSACRMMod");
            modelBuilder.Entity<QSACRMModulo>()
                .Property(x => x.DescripcionQSACRMMod)
                .HasColumnName("Descripcion_QSACRMMod");
            modelBuilder.Entity<QSACRMModulo>()
                .Property(x => x.IndexQSACRMMod)
                .HasColumnName("Index_QSACRMMod");
            modelBuilder.Entity<QSACRMModulo>()
                .Property(x => x.SistemaQSACRMMod)
                .HasColumnName("Sistema_QSACRMMod");
            modelBuilder.Entity<QSACRMModulo>().ToTable("QSACRM_Modulo");
            #endregion

            #region QSACRMClienteModulo

            // Like QSACRM_ClienteSistema, it stores client, key and module reference values plus
            // an Activo flag, all as plain columns.
            modelBuilder.Entity<QSACRMClienteModulo>()
              .Property(x => x.RegisQSACRMCliMod)
              .HasColumnName("Regis_QSACRMCliMod");
            modelBuilder.Entity<QSACRMClienteModulo>()
                .Property(x => x.RegisQSACRMCli)
                .HasColumnName("Regis_QSACRMCli");
            modelBuilder.Entity<QSACRMClienteModulo>()
                .Property(x => x.RegisQSACRMCliLlav)
                .HasColumnName("Regis_QSACRMCliLlav");
            modelBuilder.Entity<QSACRMClienteModulo>()
                .Property(x => x.RegisQSACRMMod)
                .HasColumnName("Regis_QSACRMMod");
            modelBuilder.Entity<QSACRMClienteModulo>()
                .Property(x => x.ActivoQSACRMCliMod)
                .HasColumnName("Activo_QSACRMCliMod");
            modelBuilder.Entity<QSACRMClienteModulo>().ToTable("QSACRM_ClienteModulo");
            #endregion

            #region QSACRMAbono

            // Regis_CliCali and Limitado_QSACRMAbonos are mapped; other properties of the class,
            // if any, fall back to same-named columns.
            modelBuilder.Entity<QSACRMAbono>()
              .Property(x => x.RegisQSACRMAbonos)
              .HasColumnName("Regis_QSACRMAbonos");
            modelBuilder.Entity<QSACRMAbono>()
                .Property(x => x.RegisCliCali)
                .HasColumnName("Regis_CliCali");
            modelBuilder.Entity<QSACRMAbono>()
                .Property(x => x.LimitadoQSACRMAbonos)
                .HasColumnName("Limitado_QSACRMAbonos");
            modelBuilder.Entity<QSACRMAbono>().ToTable("QSACRM_Abonos");
            #endregion

            #region QSACRMTicketEstado


            // The table has two mapped columns, and its Regis_ column name is the one repeated in
            // the ticket header and detail tables.
            modelBuilder.Entity<QSACRMTicketEstado>()
              .Property(x => x.Regis_QSACRMTktEstado)
              .HasColumnName("Regis_QSACRMTktEstado");
            modelBuilder.Entity<QSACRMTicketEstado>()
                .Property(x => x.Estado_QSACRMTktEstado)
                .HasColumnName("Estado_QSACRMTktEstado");
            modelBuilder.Entity<QSACRMTicketEstado>().ToTable("QSACRM_TicketEstado");
            #endregion

            #region QSACRMTicketTarea

            // SenInterno_QSACRMTktTar is the only mapped column besides the Regis_ one.
            modelBuilder.Entity<QSACRMTicketTarea>()
              .Property(x => x.Regis_QSACRMTktTar)
              .HasColumnName("Regis_QSACRMTktTar");
            modelBuilder.Entity<QSACRMTicketTarea>()
                .Property(x => x.SenInterno_QSACRMTktTar)
                .HasColumnName("SenInterno_QSACRMTktTar");
            modelBuilder.Entity<QSACRMTicketTarea>().ToTable("QSACRM_TicketTarea");
            #endregion

            #region WebCelularPais
            // MinCaracteres and MaxCaracteres are stored per row. The mapping applies no length
            // rule to WebUsuario.Celular, which is a separate plain column.
            modelBuilder.Entity<WebCelularPais>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebCelularPais>()
                .Property(x => x.ValorDesplegado)
                .HasColumnName("valor_desplegado");
            modelBuilder.Entity<WebCelularPais>()
                .Property(x => x.ValorSeleccionado)
                .HasColumnName("valor_seleccionado");
            modelBuilder.Entity<WebCelularPais>()
                .Property(x => x.ValorEnviar)
                .HasColumnName("valor_enviar");
            modelBuilder.Entity<WebCelularPais>()
                .Property(x => x.MinCaracteres)
                .HasColumnName("min_caracteres"); 
            modelBuilder.Entity<WebCelularPais>()
                .Property(x => x.MaxCaracteres)
                .HasColumnName("max_caracteres"); 
            modelBuilder.Entity<WebCelularPais>().ToTable("QSACRM_web_CelularPaises");

            #endregion

            #region WebCalificaciones
            // Configuring WebCalificacion here adds it to the model even though DataContext has no
            // DbSet for it, so it is reached through Set<WebCalificacion>(). ticket_id is a plain
            // column with no relationship to QSACRM_web_Tickets.
            modelBuilder.Entity<WebCalificacion>()
              .Property(x => x.Id)
              .HasColumnName("id");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.TicketId)
                .HasColumnName("ticket_id");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.Canales)
                .HasColumnName("canales");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.Interaccion)
                .HasColumnName("interaccion");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.TiemposResolucion)
                .HasColumnName("tiempos_resolucion");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.Satisfaccion)
                .HasColumnName("satisfaccion");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.Comentario)
                .HasColumnName("comentario");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.DtCreated)
                .HasColumnName("dt_created");
            modelBuilder.Entity<WebCalificacion>()
                .Property(x => x.DtDeleted)
                .HasColumnName("dt_deleted");
            // Without ToTable, EF Core would name the table after the type, since no DbSet
            // property supplies a name.
            modelBuilder.Entity<WebCalificacion>().ToTable("QSACRM_web_Calificaciones");
            #endregion

        }
    }
}
