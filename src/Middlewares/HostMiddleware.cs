using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using DRAVIRIO.Tickets.API.Service;

namespace DRAVIRIO.Tickets.API.Middlewares
{
    public class HostMiddleware
    {
        private readonly RequestDelegate _next;
        
        public HostMiddleware(RequestDelegate next)
        {
            
            _next = next;
        }

        /// <summary>
        /// Runs on every request before the rest of the pipeline, so later code reads the host set
        /// here.
        /// </summary>
        public async Task Invoke(HttpContext context, HostService hostService)
        {
            // Host.Value holds the host and port without a scheme. Strip a trailing slash so the
            // stored host has a single form.
            var host = context.Request.Host.Value.TrimEnd('/');
            // HostService is scoped, so each request sets the host on its own instance.
            hostService.SetHost(host);

            // Calling the next middleware delegate in the pipeline
            await _next.Invoke(context);
        }
    }

    // Extension method used to add the middleware to the HTTP request pipeline.
    public static class HostMiddlewareExtensions
    {
        /// <summary>
        /// Must be registered before any middleware that reads the host from HostService.
        /// </summary>
        public static IApplicationBuilder UseHostMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<HostMiddleware>();
        }
    }
}
