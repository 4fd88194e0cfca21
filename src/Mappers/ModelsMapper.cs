/*
 * Static conversions from the data entities in Models.Data to the DTOs in Models.Dto, each
 * building a new object by copying properties one by one. Single-object mappers call each other:
 * MapWebSessionToDto uses MapWebUsuarioToDto, which uses MapWebRoleToDto, and MapUserToItem reuses
 * MapWebRoleToDto and MapClienteToDto. The list mappers loop over their input and call the
 * matching single mapper for each element, keeping input order. Nothing is kept between calls.
 */
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using System.Collections.Generic;

namespace DRAVIRIO.Tickets.API.Mappers
{
    public class ModelsMapper
    {
        /// <summary>
        /// The nested Usuario is mapped only when it is loaded, so a session without it gives a DTO
        /// whose Usuario is null. DtCreated and DtDeleted widen from DateTime to DateTime?, so they
        /// are never null here.
        /// </summary>
        public static WebSessionDto MapWebSessionToDto(WebSession session) 
        {            
            return new WebSessionDto {
                Tipo = session.Tipo,
                UsuarioId = session.UsuarioId,
                Email = session.Email,
                SessionId = session.SessionId,
                DtCreated = session.DtCreated,
                DtDeleted = session.DtDeleted,                
                Usuario = (session.Usuario != null) ? 
                    MapWebUsuarioToDto(session.Usuario) : null
            };
        }
        /// <summary>
        /// Password is not copied and IdParent is not set, so both stay null in the DTO. Role goes
        /// through MapWebRoleToDto, which returns null for a missing role. A null usuario throws
        /// NullReferenceException.
        /// </summary>
        public static WebUsuarioDto MapWebUsuarioToDto(WebUsuario usuario)
        {
            return new WebUsuarioDto {
                Id = usuario.Id,                
                Apellido = usuario.Apellido,
                CelularPais = usuario.CelularPais,
                Celular = usuario.Celular,                
                ClienteId = usuario.ClienteId,
                Email = usuario.Email,
                Nombre = usuario.Nombre,
                VerifCode = usuario.VerifCode,
                Role = MapWebRoleToDto(usuario.Role)
            };
        }
        /// <summary>
        /// An empty list gives an empty list, and a null list throws in the foreach.
        /// </summary>
        public static List<WebUsuarioDto> MapListWebUsuarioToDto(List<WebUsuario> userList)
        {
            var newList = new List<WebUsuarioDto>();
            foreach(var user in userList)
            {
                newList.Add(ModelsMapper.MapWebUsuarioToDto(user));
            }
            return newList;
        }
        /// <summary>
        /// Builds the login response from three sources. Identity fields come from webSession and
        /// its Usuario. Customer fields come from cliente: RegisCli becomes IdCliente, CuitCli
        /// becomes CuitCliente and RazonSocialCli becomes RazonSocial. listaKey, servicio and
        /// abonoInfo are assigned as passed, so Keys is the caller's own list. webSession,
        /// webSession.Usuario and cliente are dereferenced without a check and must be non-null.
        /// </summary>
        public static WebSessionLoginDto MapWebSessionToLoginDto(WebSession webSession, List<string> listaKey, Cliente cliente, string servicio, AbonoInfoDto abonoInfo)
        {
            return new WebSessionLoginDto {
                Apellido = webSession.Usuario.Apellido,
                IdCliente = cliente.RegisCli,
                CuitCliente = cliente.CuitCli,
                AbonoInfo = abonoInfo,
                Email = webSession.Email,
                Keys = listaKey,
                Nombre = webSession.Usuario.Nombre,
                RoleId = webSession.Usuario.RoleId,
                SessionId = webSession.SessionId,
                Tipo = webSession.Tipo,
                UsuarioId = webSession.UsuarioId,
                RazonSocial = cliente.RazonSocialCli,
                Servicio = servicio,
            };    
        }
        /// <summary>
        /// This is the only mapper here with a null guard. A null role gives null, which
        /// MapWebUsuarioToDto keeps and MapUserToItem replaces with an empty WebRoleDto.
        /// </summary>
        public static WebRoleDto MapWebRoleToDto(WebRole role)
        {
            if(role == null) return null;
            return new WebRoleDto {
                Codigo = role.Codigo,
                Nombre = role.Nombre,
                Id = role.Id,            
            };
        }
        /// <summary>
        /// RegisCliCali is not set and stays 0. RegisCli goes into the nullable Id, so Id is never
        /// null after this call.
        /// </summary>
        public static ClienteDto MapClienteToDto(Cliente cliente){            
            return new ClienteDto{
                Cuit = cliente.CuitCli,
                RazonSocial = cliente.RazonSocialCli,
                Id = cliente.RegisCli
            };
        }
        /// <summary>
        /// Missing parts become empty objects instead of null. A null Role gives a new WebRoleDto
        /// with Id 0, and a null Empresa gives a new ClienteDto with Id null. A null ClienteId
        /// becomes 0, because Item.ClienteId is not nullable. user.Usuario itself must be non-null.
        /// </summary>
        public static Item MapUserToItem(User user)
        {
            return new Item {
                Apellido = user.Usuario.Apellido,
                Nombre = user.Usuario.Nombre,
                Id = user.Usuario.Id,
                ClienteId = user.Usuario.ClienteId??0,
                Email = user.Usuario.Email,
                CelularPais = user.Usuario.CelularPais,
                Celular = user.Usuario.Celular,
                VerifCode = user.Usuario.VerifCode,
                VerifTime = user.Usuario.VerifTime,
                Role = (user.Usuario.Role==null)?new WebRoleDto() : MapWebRoleToDto(user.Usuario.Role),
                Empresa = (user.Empresa==null)?new ClienteDto(): MapClienteToDto(user.Empresa)
            };
        }
        /// <summary>
        /// Gives one Item per User in input order. A null list throws.
        /// </summary>
        public static List<Item> MapListUserToItems(List<User> listUser)
        {
            var itemList = new List<Item>();
            foreach(var x in listUser) {
                itemList.Add(ModelsMapper.MapUserToItem(x));
            }
            return itemList;
        }
        /// <summary>
        /// Texto goes into the DTO's Text property, and ZipPwd and Usuario are not carried over.
        /// Email and Cerrable are [NotMapped] on WebTicket, so they copy whatever was set on this
        /// instance before the call.
        /// </summary>
        public static WebTicketDto MapWebTicketToDto(WebTicket ticket)
        {
            return new WebTicketDto {
                Asunto = ticket.Asunto,
                Llave = ticket.Llave,
                SisDesc = ticket.SisDesc,
                SisId = ticket.SisId,
                Text = ticket.Texto,
                Id = ticket.Id,
                DtCreated = ticket.DtCreated,
                UltimaRespuesta = ticket.UltimaRespuesta,
                Estado = ticket.Estado,
                Pin = ticket.Pin,
                Leido = ticket.Leido,
                Numero_QSACRMTktCab = ticket.Numero_QSACRMTktCab,
                UsuarioId = ticket.UsuarioId,
                Email = ticket.Email,
                ParentId = ticket.ParentId,
                ModuloId = ticket.ModuloId,
                ModuloDesc = ticket.ModuloDesc,                
                Cerrable = ticket.Cerrable
            };
        }
        /// <summary>
        /// Historial is assigned by reference, so the DTO and the source share one TicketHistory
        /// list.
        /// </summary>
        public static TicketResponseDto MapTicketResponseToDto(TicketResponse ticket)
        {
            return new TicketResponseDto {
                Id = ticket.Id,                
                NumeroTicketCab = ticket.NumeroTicketCab,
                Pin = ticket.Pin,
                Asunto = ticket.Asunto,
                Estado = ticket.Estado,
                Historial = ticket.Historial,
                Cerrado = ticket.Cerrado,
                Cerrable = ticket.Cerrable,
                Grupo = ticket.Grupo
            };
        }
        public static List<WebTicketDto> MapListTicketToDto(List<WebTicket> listTicket)
        {
            var newList = new List<WebTicketDto>();
            foreach(var ticket in listTicket)
            {
                newList.Add(ModelsMapper.MapWebTicketToDto(ticket));
            }
            return newList;
        }
        /// <summary>
        /// Nuevo is copied as stored, and SetNuevo is not called here. If the flag should follow
        /// the record's age, SetNuevo has to run before mapping. DtDeleted is not carried over.
        /// </summary>
        public static WebNovedadDto MapNovedadToDto(WebNovedad novedad)
        {
            return new WebNovedadDto {
                Id = novedad.Id,
                Titulo = novedad.Titulo,
                Texto = novedad.Texto,
                Nuevo = novedad.Nuevo,
                Leida = novedad.Leida,
                Vencimiento = novedad.Vencimiento,
                DtCreated = novedad.DtCreated
            };
        }
        public static List<WebNovedadDto> MapListNovedadToDto(List<WebNovedad> listNovedad)
        {
            var listNovedadDto = new List<WebNovedadDto>();
            foreach(var novedad in listNovedad)
            {
                listNovedadDto.Add(ModelsMapper.MapNovedadToDto(novedad));
            }
            return listNovedadDto;
        }
        public static WebParametroDto MapParametroToDto(WebParametro parametro)
        {
            return new WebParametroDto {
                Id = parametro.Id,
                Codigo = parametro.Codigo,
                Nombre = parametro.Nombre,
                Valor = parametro.Valor
            };
        }
        public static List<WebParametroDto> MapListParametroToDto(List<WebParametro> listParametro)
        {
            var listParametroDto = new List<WebParametroDto>();
            foreach(var parametro in listParametro)
            {
                listParametroDto.Add(ModelsMapper.MapParametroToDto(parametro));
            }
            return listParametroDto;
        }
        /// <summary>
        /// Copies TicketId, the four byte? scores and DtCreated. Comentario, DtDeleted and Ticket
        /// stay null in the DTO.
        /// </summary>
        public static WebCalificacionDto MapWebCalificacionToDto(WebCalificacion calificacion)
        {
            return new WebCalificacionDto {            
                TicketId = calificacion.TicketId,
                Canales = calificacion.Canales,
                Interaccion = calificacion.Interaccion,
                TiemposResolucion = calificacion.TiemposResolucion,
                Satisfaccion = calificacion.Satisfaccion,                
                DtCreated = calificacion.DtCreated
            };
        }
    }
}
