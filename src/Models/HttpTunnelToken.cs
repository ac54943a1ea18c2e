namespace Lantatro.App.Models
{
    /// <summary>
    /// The server's answer to a tunnel token request: the token and the customer after the charge.
    /// </summary>
    public class HttpTunnelToken
    {
        public Customer Customer { get; set; }

        public string Token { get; set; }
    }
}
