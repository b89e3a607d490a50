/*
 * Renders a support chat page at /support and forwards each message the user sends to a chat
 * endpoint whose URL comes from configuration. Typing updates userInput through ValueChanged, and
 * both the Enter key and the Send button run SendMessage. SendMessage appends the user's message,
 * posts it as JSON and reads the reply as a stream of JSON lines. It joins the text pieces from
 * those lines until one is marked done, then appends the whole reply as a bot message and
 * re-renders. The messages list holds the chat history for as long as the component instance
 * lives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using MudBlazor;

namespace CrowdSafeMap.Pages
{
    [Route("/support")]
    public class CustomerSupport : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup after the container in BuildRenderTree; the class names must match
        /// the chat-window div and the CssClass values SendMessage gives each ChatMessage.
        /// </summary>
        private const string ChatStyles = @"<style>
    .chat-window {
        max-height: 400px;
        overflow-y: auto;
        margin-bottom: 1rem;
    }

    .user-message {
        text-align: right;
        background-color: #d1ffd1;
        padding: 0.5rem;
        margin: 0.5rem;
        border-radius: 10px;
    }

    .bot-message {
        text-align: left;
        background-color: #d1d1ff;
        padding: 0.5rem;
        margin: 0.5rem;
        border-radius: 10px;
    }
</style>";

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }

        private string userInput;
        /// <summary>
        /// Chat history in send order; BuildRenderTree draws one div per entry, and nothing here
        /// removes entries.
        /// </summary>
        private List<ChatMessage> messages = new List<ChatMessage>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudPaper>(2);
                container.AddAttribute(3, "Class", "pa-4");
                container.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudText>(5);
                    paper.AddAttribute(6, "Typo", Typo.h4);
                    paper.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, "Customer Support Chat")));
                    paper.CloseComponent();

                    paper.OpenElement(9, "div");
                    paper.AddAttribute(10, "class", "chat-window");
                    // Every entry repeats sequence numbers 11 to 13, and with no key set the
                    // renderer matches message divs by position in the list.
                    foreach (var message in messages)
                    {
                        paper.OpenElement(11, "div");
                        paper.AddAttribute(12, "class", message.CssClass);
                        paper.AddContent(13, message.Text);
                        paper.CloseElement();
                    }
                    paper.CloseElement();

                    paper.OpenComponent<MudTextField<string>>(14);
                    paper.AddAttribute(15, "Label", "Your message");
                    // Immediate pushes the value on each keystroke, so the Send button's Disabled
                    // state and the Enter handler see the current text instead of waiting for
                    // blur.
                    paper.AddAttribute(16, "Immediate", true);
                    paper.AddAttribute(17, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyPress));
                    paper.AddAttribute(18, "Value", userInput);
                    paper.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { userInput = value; }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudButton>(20);
                    paper.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
                    // Disabled for null, empty or whitespace-only input, the same test SendMessage
                    // repeats.
                    paper.AddAttribute(22, "Disabled", string.IsNullOrWhiteSpace(userInput));
                    paper.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, "Send")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(25, ChatStyles);
        }

        private async Task SendMessage()
        {
            // Needed because the Enter path bypasses the disabled Send button.
            if (string.IsNullOrWhiteSpace(userInput))
                return;

            messages.Add(new ChatMessage { Text = userInput, CssClass = "user-message" });
            // Re-renders so the user's own message shows before the network wait starts.
            StateHasChanged();

            try
            {
                // The anonymous object serializes to a body with model and prompt fields;
                // userInput is still intact here because it is only cleared after the whole reply
                // has been read.
                var response = await Http.PostAsJsonAsync(Configuration["ChatApiUrl"], new
                {
                    model = "mistral:7b",
                    prompt = userInput
                });

                // A non-success status throws here and lands in the outer catch, which shows it in
                // a snackbar.
                response.EnsureSuccessStatusCode();

                using var responseStream = await response.Content.ReadAsStreamAsync();
                using var reader = new StreamReader(responseStream);

                string accumulatedResponse = string.Empty;

                // ReadLineAsync returns null at end of stream, which fails the string pattern and
                // ends the loop.
                while (await reader.ReadLineAsync() is string line)
                {
                    Console.WriteLine($"Line: {line}");
                    try
                    {
                        // Each line must be one JSON object; an empty or malformed line throws, is
                        // logged by the inner catch, and reading continues. For example, lines
                        // with response "Hel" and done false, then "lo" and done true, produce one
                        // bot message "Hello".
                        var partial = System.Text.Json.JsonSerializer.Deserialize<PartialResponse>(line);
                        accumulatedResponse += partial.response;
                        if (partial.done == true)
                        {
                            messages.Add(new ChatMessage { Text = accumulatedResponse, CssClass = "bot-message" });
                            Console.WriteLine($"End of Message - {accumulatedResponse}");
                            StateHasChanged();
                            // Reset so that a stream carrying more than one done marker yields
                            // separate bot messages.
                            accumulatedResponse = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error deserializing line: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the user's message stays in the list with no reply added.
                Snackbar.Add($"Error sending message: {ex.Message}", Severity.Error);
            }
            // Cleared whether or not the request succeeded.
            userInput = string.Empty;
        }

        private async Task HandleKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                // Awaited so the page re-renders after SendMessage has cleared the field.
                await SendMessage();
            }
        }

        /// <summary>
        /// One chat bubble; CssClass picks the user-message or bot-message style.
        /// </summary>
        private class ChatMessage
        {
            public string Text { get; set; }
            public string CssClass { get; set; }
        }

        /// <summary>
        /// Shape of one streamed JSON line; only response and done are read, and the lowercase
        /// names match the JSON keys under the serializer's default case-sensitive matching.
        /// </summary>
        private class PartialResponse
        {
            public string model { get; set; }
            public string created_at { get; set; }
            public string response { get; set; }
            public bool done { get; set; }
            public string done_reason { get; set; }
            public List<int> context { get; set; }
            public long total_duration { get; set; }
            public long load_duration { get; set; }
            public int prompt_eval_count { get; set; }
            public long prompt_eval_duration { get; set; }
            public int eval_count { get; set; }
            public long eval_duration { get; set; }
        }
    }
}
