using Meldevio.AspNet;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace AspNetSite.Controllers
{
    /// <summary>
    /// Serves the image of the request's language: /image/flag gives images/fi/flag.png for
    /// Finnish and images/flag.png for the other languages.
    /// </summary>
    [ApiController]
    public class ImageController : ControllerBase
    {
        private readonly IWebHostEnvironment environment;

        public ImageController(IWebHostEnvironment environment)
        {
            this.environment = environment;
        }

        [HttpGet("image/{name}")]
        public IActionResult Get(string name)
        {
            return this.GetImage(environment.WebRootPath, name);
        }
    }
}
