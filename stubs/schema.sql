-- Stand-in for the SQL Server database: the tables that DataContext maps (generated once with
-- EF Core's GenerateCreateScript() for SQLite), and the rows the portal needs to start.
-- SqlServerStandIn.cs runs this script when the SQLite file named by ConnectionString is missing.

CREATE TABLE "Cliente" (
    "Regis_Cli" INTEGER NOT NULL CONSTRAINT "PK_Cliente" PRIMARY KEY AUTOINCREMENT,
    "CuitCli" TEXT NULL,
    "RazonSocialCli" TEXT NULL,
    "Regis_CliCali" INTEGER NOT NULL,
    "CodigoCli" TEXT NULL,
    "RazonSocialBusCli" TEXT NULL
);

CREATE TABLE "ClienteCalificacion" (
    "Regis_CliCali" INTEGER NOT NULL CONSTRAINT "PK_ClienteCalificacion" PRIMARY KEY AUTOINCREMENT,
    "CodigoCliCali" INTEGER NOT NULL,
    "DescrCliCali" TEXT NULL,
    "AbrevCliCali" TEXT NULL
);

CREATE TABLE "QSACRM_Abonos" (
    "Regis_QSACRMAbonos" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_Abonos" PRIMARY KEY AUTOINCREMENT,
    "Regis_CliCali" INTEGER NOT NULL,
    "Limitado_QSACRMAbonos" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_Cliente" (
    "Regis_QSACRMCli" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_Cliente" PRIMARY KEY AUTOINCREMENT,
    "Regis_Cli" INTEGER NOT NULL,
    "CantConsultas_QSACRMCli" INTEGER NOT NULL,
    "RazSocialBus_QSACRMCli" TEXT NULL
);

CREATE TABLE "QSACRM_ClienteContacto" (
    "Regis_QSACRMCliCont" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_ClienteContacto" PRIMARY KEY AUTOINCREMENT,
    "Regis_QSACRMCli" INTEGER NOT NULL,
    "Nombre_QSACRMCliCont" TEXT NULL,
    "Email_QSACRMCliCont" TEXT NULL,
    "Interno_QSACRMCliCont" TEXT NULL,
    "ID_QSACRMWebUsu" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_ClienteLlave" (
    "Regis_QSACRMCliLlav" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_ClienteLlave" PRIMARY KEY AUTOINCREMENT,
    "NroLlave_QSACRMCliLlav" TEXT NULL,
    "Regis_QSACRMCli" INTEGER NOT NULL,
    "Activa_QSACRMCliLlav" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_ClienteModulo" (
    "Regis_QSACRMCliMod" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_ClienteModulo" PRIMARY KEY AUTOINCREMENT,
    "Regis_QSACRMCli" INTEGER NOT NULL,
    "Regis_QSACRMCliLlav" INTEGER NOT NULL,
    "Regis_QSACRMMod" INTEGER NOT NULL,
    "Activo_QSACRMCliMod" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_ClienteSistema" (
    "Regis_QSACRMCliSis" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_ClienteSistema" PRIMARY KEY AUTOINCREMENT,
    "Regis_QSACRMSis" INTEGER NOT NULL,
    "Regis_QSACRMCliLlav" INTEGER NOT NULL,
    "Regis_QSACRMCli" INTEGER NOT NULL,
    "Activo_QSACRMCliSis" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_Modulo" (
    "Regis_QSACRMMod" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_Modulo" PRIMARY KEY AUTOINCREMENT,
    "Descripcion_QSACRMMod" TEXT NULL,
    "Index_QSACRMMod" INTEGER NOT NULL,
    "Sistema_QSACRMMod" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_Sistema" (
    "Regis_QSACRMSis" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_Sistema" PRIMARY KEY AUTOINCREMENT,
    "Descripcion_QSACRMSis" TEXT NULL,
    "Tipo_QSACRMSis" INTEGER NOT NULL,
    "Sistema_QSACRMSis" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_TicketCab" (
    "Regis_QSACRMTktCab" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_TicketCab" PRIMARY KEY AUTOINCREMENT,
    "FechaInicio_QSACRMTktCab" TEXT NOT NULL,
    "FechaCierre_QSACRMTktCab" TEXT NULL,
    "Numero_QSACRMTktCab" INTEGER NOT NULL,
    "PIN_WT" TEXT NULL,
    "Regis_QSACRMTktEstado" INTEGER NULL,
    "Regis_QSACRMTktTar" INTEGER NOT NULL,
    "Cerrado" INTEGER NOT NULL,
    "Regis_QSACRMCli" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_TicketDet" (
    "Regis_QSACRMTktDet" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_TicketDet" PRIMARY KEY AUTOINCREMENT,
    "Regis_QSACRMTktCab" INTEGER NOT NULL,
    "FechaResp_QSACRMTktDet" TEXT NOT NULL,
    "Respuesta_QSACRMTktDet" TEXT NULL,
    "RegisAtendio_Usu" INTEGER NOT NULL,
    "RespHTML_QSACRMTktDet" TEXT NULL,
    "Regis_QSACRMTktTar" INTEGER NOT NULL,
    "RespWebHTML_QSACRMTktDet" TEXT NULL,
    "Regis_QSACRMTktEstado" INTEGER NOT NULL,
    "SenCumplido_QSACRMTktDet" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_TicketEstado" (
    "Regis_QSACRMTktEstado" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_TicketEstado" PRIMARY KEY AUTOINCREMENT,
    "Estado_QSACRMTktEstado" TEXT NULL
);

CREATE TABLE "QSACRM_TicketTarea" (
    "Regis_QSACRMTktTar" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_TicketTarea" PRIMARY KEY AUTOINCREMENT,
    "SenInterno_QSACRMTktTar" INTEGER NOT NULL
);

CREATE TABLE "QSACRM_web_CelularPaises" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_CelularPaises" PRIMARY KEY AUTOINCREMENT,
    "valor_desplegado" TEXT NULL,
    "valor_seleccionado" TEXT NULL,
    "valor_enviar" TEXT NULL,
    "min_caracteres" INTEGER NULL,
    "max_caracteres" INTEGER NULL
);

CREATE TABLE "QSACRM_web_Novedades" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Novedades" PRIMARY KEY AUTOINCREMENT,
    "titulo" TEXT NULL,
    "texto" TEXT NULL,
    "vencimiento" TEXT NOT NULL,
    "leida" INTEGER NOT NULL,
    "dt_created" TEXT NOT NULL,
    "dt_deleted" TEXT NOT NULL
);

CREATE TABLE "QSACRM_web_Parametros" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Parametros" PRIMARY KEY AUTOINCREMENT,
    "codigo" TEXT NULL,
    "nombre" TEXT NULL,
    "valor" TEXT NULL
);

CREATE TABLE "QSACRM_web_Roles" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Roles" PRIMARY KEY AUTOINCREMENT,
    "codigo" TEXT NULL,
    "nombre" TEXT NULL
);

CREATE TABLE "Usuarios" (
    "Regis_Usu" INTEGER NOT NULL CONSTRAINT "PK_Usuarios" PRIMARY KEY AUTOINCREMENT,
    "MailNombre_Usu" TEXT NULL
);

CREATE TABLE "QSACRM_web_Usuarios" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Usuarios" PRIMARY KEY AUTOINCREMENT,
    "cliente_id" INTEGER NULL,
    "rol_id" INTEGER NOT NULL,
    "nombre" TEXT NULL,
    "apellido" TEXT NULL,
    "email" TEXT NULL,
    "celular_pais" TEXT NULL,
    "celular" TEXT NULL,
    "pwd" TEXT NULL,
    "verif_code" TEXT NULL,
    "verif_time" TEXT NULL,
    CONSTRAINT "FK_QSACRM_web_Usuarios_QSACRM_web_Roles_rol_id" FOREIGN KEY ("rol_id") REFERENCES "QSACRM_web_Roles" ("id") ON DELETE CASCADE
);

CREATE TABLE "QSACRM_web_Sesiones" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Sesiones" PRIMARY KEY AUTOINCREMENT,
    "tipo" TEXT NULL,
    "usuario_id" INTEGER NOT NULL,
    "email" TEXT NULL,
    "sessionid" TEXT NULL,
    "dt_created" TEXT NOT NULL,
    "dt_deleted" TEXT NOT NULL,
    CONSTRAINT "FK_QSACRM_web_Sesiones_QSACRM_web_Usuarios_usuario_id" FOREIGN KEY ("usuario_id") REFERENCES "QSACRM_web_Usuarios" ("id") ON DELETE CASCADE
);

CREATE TABLE "QSACRM_web_Tickets" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Tickets" PRIMARY KEY AUTOINCREMENT,
    "usuario_id" INTEGER NOT NULL,
    "llave" TEXT NULL,
    "sis_id" INTEGER NOT NULL,
    "sis_desc" TEXT NULL,
    "pin" TEXT NULL,
    "asunto" TEXT NULL,
    "texto" TEXT NULL,
    "parent_id" INTEGER NULL,
    "mod_id" INTEGER NULL,
    "mod_desc" TEXT NULL,
    "zip_pwd" TEXT NULL,
    "leido" INTEGER NOT NULL,
    "dt_created" TEXT NOT NULL,
    "dt_deleted" TEXT NOT NULL,
    CONSTRAINT "FK_QSACRM_web_Tickets_QSACRM_web_Usuarios_usuario_id" FOREIGN KEY ("usuario_id") REFERENCES "QSACRM_web_Usuarios" ("id") ON DELETE CASCADE
);

CREATE TABLE "QSACRM_web_Calificaciones" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_QSACRM_web_Calificaciones" PRIMARY KEY AUTOINCREMENT,
    "ticket_id" INTEGER NULL,
    "canales" INTEGER NULL,
    "interaccion" INTEGER NULL,
    "tiempos_resolucion" INTEGER NULL,
    "satisfaccion" INTEGER NULL,
    "comentario" TEXT NULL,
    "dt_created" TEXT NOT NULL,
    "dt_deleted" TEXT NULL,
    CONSTRAINT "FK_QSACRM_web_Calificaciones_QSACRM_web_Tickets_ticket_id" FOREIGN KEY ("ticket_id") REFERENCES "QSACRM_web_Tickets" ("id")
);

CREATE INDEX "IX_QSACRM_web_Calificaciones_ticket_id" ON "QSACRM_web_Calificaciones" ("ticket_id");

CREATE INDEX "IX_QSACRM_web_Sesiones_usuario_id" ON "QSACRM_web_Sesiones" ("usuario_id");

CREATE INDEX "IX_QSACRM_web_Tickets_usuario_id" ON "QSACRM_web_Tickets" ("usuario_id");

CREATE INDEX "IX_QSACRM_web_Usuarios_rol_id" ON "QSACRM_web_Usuarios" ("rol_id");

INSERT INTO "QSACRM_web_Roles" ("id", "codigo", "nombre") VALUES
    (1, 'ADM', 'Administrador general'),
    (2, 'CLA', 'Administrador del cliente'),
    (3, 'USR', 'Usuario');

INSERT INTO "QSACRM_web_Parametros" ("codigo", "nombre", "valor") VALUES
    ('CIETKT', 'Días sin respuesta tras los que se cierra un ticket', '10'),
    ('ADVCTKT', 'Días antes del cierre en que se avisa al cliente', '2'),
    ('DEVURL', 'URL de desarrollo', 'http://127.0.0.1:5000'),
    ('QAURL', 'URL de QA', 'https://qa.soporte.example.com'),
    ('PRODURL', 'URL de producción', 'https://soporte.example.com'),
    ('DEVEMAILS', 'Emails de prueba en desarrollo', 'dev@example.com'),
    ('QAEMAILS', 'Emails de prueba en QA', 'qa@example.com'),
    ('PRODEMAILS', 'Emails de prueba en producción', 'soporte@example.com');

INSERT INTO "QSACRM_TicketEstado" ("Regis_QSACRMTktEstado", "Estado_QSACRMTktEstado") VALUES
    (1, 'PDT'),
    (2, 'PRC');
