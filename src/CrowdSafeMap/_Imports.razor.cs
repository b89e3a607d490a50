using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json; 

namespace CrowdSafeMap
{
    /// <summary>
    /// Empty partial-free component; the using directives above are what this file contributes to
    /// the namespace.
    /// </summary>
    public class _Imports : ComponentBase
    {
    }
}
