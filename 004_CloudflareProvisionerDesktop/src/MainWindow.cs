/*
 * Drives a WPF wizard that signs a technician into Cloudflare through a browser OAuth flow and
 * then either provisions remote access for a local web application or removes it. Everything is
 * built in code: each state change updates fields, and `Render` rebuilds the step rail, page body
 * and footer from scratch. `SignInAsync` builds the authenticated `HttpClient` and
 * `CloudflareApiService` that `NextAsync`, `RemoveAsync`, `TestConnectionAsync` and the
 * diagnostics window use. Long Cloudflare calls run on `Task.Run` and marshal conflict and
 * confirmation prompts back through the `Dispatcher`. `OnClosing` delays closing until sign-in is
 * cancelled or the session is revoked, and records whether the run ended cancelled or failed.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using CloudflareProvisioner.Lib.Models;
using CloudflareProvisioner.Lib.Services;
using CloudflareProvisioner.Lib.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace CloudflareProvisioner.Desktop;

public sealed class MainWindow : Window
{
    /// <summary>
    /// Wizard inputs shared with the page builders and validators. It is internal so tests and the
    /// installer wrapper can read the chosen product and serial.
    /// </summary>
    internal readonly WizardState State = new();
    /// <summary>
    /// Shared with the OAuth client, the HTTP logging handler and the API service. Its `Written`
    /// event feeds the activity panel, and its protected values mask tokens in sanitized text.
    /// </summary>
    private readonly OperationLog log = new();
    private readonly CloudflareOAuthClient oauth;
    /// <summary>
    /// The verified session. It is null until `SignInAsync` has passed the access check, and it is
    /// cleared again by `ClearLocalSession`.
    /// </summary>
    private OAuthSession? session;
    /// <summary>
    /// Exists only while a sign-in is running. The footer's "Cancel sign-in" button and `OnClosing`
    /// both cancel it.
    /// </summary>
    private CancellationTokenSource? authCancellation;
    private bool authenticating;
    /// <summary>
    /// Set when the user closes the window during sign-in. The window then closes itself once
    /// `SignInAsync` or `SignOutAsync` finishes.
    /// </summary>
    private bool closeRequested;
    /// <summary>
    /// Lets the next `Close` call pass straight through `OnClosing`, after sign-out or a cancelled
    /// sign-in has already finished its cleanup.
    /// </summary>
    private bool allowClose;
    /// <summary>
    /// Set only by `Preview`, so that `HasSession` is true without a real OAuth session.
    /// </summary>
    private bool offlinePreview;
    private DeploymentSettings? settings;
    private CloudflareApiService? api;
    private HttpClient? http;
    /// <summary>
    /// Result of a successful provisioning run. It is non-null exactly when step 5 shows the
    /// provisioning results, and `Reset` nulls it.
    /// </summary>
    private ProvisioningStatus? result;
    /// <summary>
    /// Status of a removal run. It also keeps partial progress when removal stops with a
    /// `RemovalException`.
    /// </summary>
    private RemovalStatus? removal;
    /// <summary>
    /// True only after `RemoveAsync` completes. `Outcome` uses it to report success for removals,
    /// because `result` stays null in that mode.
    /// </summary>
    private bool removed;
    /// <summary>
    /// Page content area. `Render` clears it and fills it again on every call.
    /// </summary>
    private readonly StackPanel body = new() { Margin = new(32, 22, 32, 24) };
    private readonly StackPanel steps = new() { Margin = new(20, 28, 12, 12) };
    private readonly StackPanel footer = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
    /// <summary>
    /// Error line appended at the bottom of every page. Its text also serves as the closing error
    /// that `Outcome` inspects.
    /// </summary>
    private readonly TextBlock error = new() { TextWrapping = TextWrapping.Wrap, Margin = new(0, 12, 0, 4), Foreground = Brushes.IndianRed };
    private readonly TextBox details = new()
    {
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        MaxHeight = 180,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
    };
    /// <summary>
    /// Collapsed expander that holds the sanitized exception text. `ShowError` makes it visible and
    /// `ClearError` hides it.
    /// </summary>
    private readonly Expander errorDetails = new() { Margin = new(0, 6, 0, 0) };
    private readonly ComboBox language = new() { Width = 140, Margin = new(8) };
    private readonly Button diagnostics;
    /// <summary>
    /// The most recent log lines, capped at 300, shown in the activity box while busy. It is
    /// cleared at the start of each provisioning or removal.
    /// </summary>
    private readonly Queue<string> activity = [];
    /// <summary>
    /// Only set while a busy page is displayed. The log handler writes to it when it is non-null,
    /// and `Render` resets it so a discarded box is never updated.
    /// </summary>
    private TextBox? activityBox;
    /// <summary>
    /// Wizard page index: 0 preparation, 1 application, 2 connection, 3 access, 4 review, 5 result.
    /// </summary>
    private int step;
    /// <summary>
    /// `pt` starts from the UI culture (a two-letter code of "pt") and can be overridden by the
    /// launch options or the language box. `ready` means the configuration loaded and the process
    /// runs as administrator.
    /// </summary>
    private bool busy, pt = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "pt", ready;
    /// <summary>
    /// When true, `LoadConfiguration` no longer overwrites `State.Address` and `State.EmailDomains`
    /// with configured defaults. This keeps user or installer values across rechecks.
    /// </summary>
    private bool preserveDefaults;
    private readonly LaunchOptions launch;
    /// <summary>
    /// Snapshot of the error text taken in `OnClosing`, so `Outcome` can tell a failure apart from
    /// a plain cancel after the window is gone.
    /// </summary>
    private string closingError = "";
    /// <summary>
    /// True when the last visible error came from a cancellation rather than a failure.
    /// `ClearError` resets it.
    /// </summary>
    private bool userCancelled;
    /// <summary>
    /// Snapshot of `userCancelled` taken when closing starts.
    /// </summary>
    private bool closingCancelled;
    /// <summary>
    /// Cancellation source of the running connection test. `Reset`, closing and the `Closed`
    /// handler cancel it.
    /// </summary>
    private CancellationTokenSource? testCancellation;
    private ConnectionReport? connectionReport;
    private bool testing;
    /// <summary>
    /// Set in the `Closed` handler so that a connection test finishing later does not rebuild the
    /// UI of a closed window.
    /// </summary>
    private bool windowClosed;
    /// <summary>
    /// Optional override used instead of the Cloudflare-backed connection test. When it is set, the
    /// test button is enabled even without an API service.
    /// </summary>
    internal Func<ConnectionTest>? ConnectionTestFactory { get; set; }
    internal ConnectionReport? LastConnectionReport => connectionReport;
    /// <summary>
    /// Chooses the English or Portuguese text for the current language setting; every user-visible
    /// string goes through it.
    /// </summary>
    internal string T(string english, string portuguese) => pt ? portuguese : english;
    internal int CurrentStep => step;
    /// <summary>
    /// Both flags block navigation, language changes and diagnostics. Sign-out reuses
    /// `authenticating` as its busy flag.
    /// </summary>
    internal bool IsBusy => busy || authenticating;
    /// <summary>
    /// A session counts only if it is still available, so an expired token sends the user back to
    /// step 0 at provisioning time.
    /// </summary>
    private bool HasSession => offlinePreview || session?.IsAvailable == true;
    /// <summary>
    /// Removal mode comes only from the launch options. It changes the visible steps to
    /// Preparation, Review and Result.
    /// </summary>
    private bool Removing => launch.Remove;
    /// <summary>
    /// Success needs either a provisioning result or a completed removal. Otherwise the run is a
    /// failure only when an error was on screen at closing and it was not a user cancel. Example:
    /// no result, closing error "Provisioning failed…" and no cancel gives Failed; an empty error
    /// text gives Cancelled.
    /// </summary>
    internal LaunchOutcome Outcome =>
        result is null && !removed
            ? closingCancelled || string.IsNullOrEmpty(closingError)
                ? LaunchOutcome.Cancelled
                : LaunchOutcome.Failed
            : LaunchOutcome.Success;

    /// <summary>
    /// Builds the text handed back to the installer. It uses the removal builder in removal mode
    /// and the provisioning builder otherwise, and always passes the outcome and closing error
    /// captured above.
    /// </summary>
    internal string InstallerResultText() =>
        Removing
            ? InstallerResult.BuildRemoval(Outcome, State.IsSmartMcp, removal, closingError)
            : InstallerResult.Build(Outcome, State.IsSmartMcp, result, closingError);

    /// <summary>
    /// Default launch with no installer options, so the culture decides the language and all
    /// products can be chosen.
    /// </summary>
    public MainWindow() : this(new()) { }

    internal MainWindow(LaunchOptions launch)
    {
        this.launch = launch;
        // An explicit language in the launch options wins over the UI culture detected in the
        // field initializer.
        if (launch.Portuguese is { } portuguese) pt = portuguese;
        oauth = new CloudflareOAuthClient(log);
        Title = "Cloudflare Provisioner";
        Width = 1000; Height = 790; MinWidth = 760; MinHeight = 620;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ThemeMode = ThemeMode.System;
        FontFamily = new("Segoe UI"); FontSize = 14;
        var dock = new DockPanel();
        // A dynamic resource reference, so the background follows the system theme resource if it
        // changes while the window is open.
        dock.SetResourceReference(BackgroundProperty, "WindowBackground");
        var header = new DockPanel { Margin = new(24, 10, 24, 10) };
        DockPanel.SetDock(header, Dock.Top);
        language.Items.Add("English"); language.Items.Add("Português");
        language.SelectedIndex = pt ? 1 : 0;
        DockPanel.SetDock(language, Dock.Right);
        header.Children.Add(language);
        header.Children.Add(new TextBlock { Text = "Cloudflare Provisioner", FontSize = 23, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        dock.Children.Add(header);
        var actions = new DockPanel { Margin = new(24, 12, 24, 18) };
        DockPanel.SetDock(actions, Dock.Bottom);
        DockPanel.SetDock(footer, Dock.Right);
        actions.Children.Add(footer);
        // Created here rather than in `Render` because it sits outside the rebuilt footer.
        // `Render` only updates its caption and enabled state.
        diagnostics = Button("", ShowDiagnostics);
        actions.Children.Add(diagnostics);
        dock.Children.Add(actions);
        var rail = new Border { Width = 205, Child = steps, BorderThickness = new(0, 0, 1, 0), BorderBrush = SystemColors.ControlDarkBrush };
        DockPanel.SetDock(rail, Dock.Left);
        dock.Children.Add(rail);
        dock.Children.Add(new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalContentAlignment = HorizontalAlignment.Stretch });
        Content = dock;
        errorDetails.Content = details;
        // Switching language only flips the flag and rebuilds the page. Inputs live in `State`, so
        // nothing typed is lost.
        language.SelectionChanged += (_, _) => { pt = language.SelectedIndex == 1; Render(); };
        // Log lines can be written from the background provisioning task, so the update is posted
        // to the UI thread before the queue and text box are touched.
        log.Written += line => Dispatcher.BeginInvoke(() =>
        {
            activity.Enqueue(line);
            while (activity.Count > 300) activity.Dequeue();
            // The whole box is rewritten from the queue and scrolled to the end, so the newest
            // line stays visible.
            if (activityBox is not null) { activityBox.Text = string.Join(Environment.NewLine, activity); activityBox.ScrollToEnd(); }
        });
        // `OnClosing` may cancel a close to finish sign-in cancellation or token revocation first.
        Closing += OnClosing;
        // Final cleanup after the window is gone. It stops any connection test and disposes the
        // HTTP client, session, OAuth client and any sign-in cancellation source.
        Closed += (_, _) =>
        {
            windowClosed = true;
            testCancellation?.Cancel();
            http?.Dispose();
            session?.Dispose();
            oauth.Dispose();
            authCancellation?.Dispose();
        };
        // The order matters: configuration defaults are loaded first, then launch options override
        // them, then the first page is drawn.
        LoadConfiguration();
        ApplyLaunchOptions();
        Render();
    }

    /// <summary>
    /// Applies installer-supplied values on top of the loaded configuration and locks them against
    /// later configuration reloads.
    /// </summary>
    private void ApplyLaunchOptions()
    {
        if (launch.SmartMcp is { } smartMcp)
        {
            // With settings available, `SelectProduct` applies product-specific defaults. Without
            // settings (a failed load) only the flag is set.
            if (settings is not null) State.SelectProduct(smartMcp, settings);
            else State.IsSmartMcp = smartMcp;
        }
        if (launch.Serial is not null) State.Serial = launch.Serial;
        if (launch.Address is not null) State.Address = launch.Address;
        // After an installer preset, rechecking the configuration must not reset the address or
        // email domains.
        if (launch.SmartMcp is not null || launch.Address is not null) preserveDefaults = true;
    }

    /// <summary>
    /// Creates a styled button whose click handler runs inside `Guard`. Handlers that start a task
    /// and discard it only get protection for their synchronous part.
    /// </summary>
    private Button Button(string caption, Action action)
    {
        var button = new Button { Content = caption, Padding = new(16, 8, 16, 8), Margin = new(4), MinWidth = 90 };
        button.Click += (_, _) => Guard(action);
        return button;
    }

    /// <summary>
    /// Turns exceptions thrown by a button action into the on-page error message instead of letting
    /// them reach the dispatcher.
    /// </summary>
    private void Guard(Action action)
    {
        try { action(); }
        catch (Exception ex) { ShowError(T("The action could not be completed.", "Não foi possível concluir a ação."), ex); }
    }

    /// <summary>
    /// Reloads deployment settings, checks administrator rights and validates the redirect URI.
    /// `ready` becomes true only when all three pass, and the Next and Sign in buttons depend on
    /// it.
    /// </summary>
    private void LoadConfiguration()
    {
        // Reset first so that any early return or exception leaves the wizard blocked at step 0.
        ready = false;
        // A reload drops the current local session and API client, so the user has to sign in
        // again after a recheck.
        ClearLocalSession();
        try
        {
            // Reads settings next to the executable, with embedded defaults as the fallback
            // source.
            settings = DeploymentSettings.Load(AppContext.BaseDirectory, DeploymentSettings.EmbeddedDefaults());
            // Configured defaults fill the address and email domains only on the first successful
            // load and only when no installer preset exists.
            if (!preserveDefaults)
            {
                State.Address = settings.DefaultServiceAddress;
                State.EmailDomains = settings.AllowedEmailDomains;
            }
            using var identity = WindowsIdentity.GetCurrent();
            var administrator = new WindowsPrincipal(identity)
                .IsInRole(WindowsBuiltInRole.Administrator);
            var missing = settings.Missing();
            // Missing settings and missing administrator rights both stop here. The missing
            // setting names are appended to the error line, and the administrator hint goes into
            // the details.
            if (missing.Length > 0 || !administrator)
            {
                error.Text = T("Configuration or administrator access is missing. Contact support, then retry.", "Falta configuração ou acesso de administrador. Contacte o suporte e tente novamente.");
                if (missing.Length > 0) error.Text += Environment.NewLine + string.Join(Environment.NewLine, missing);
                details.Text = "";
                if (!administrator) details.Text += Environment.NewLine + T("Run as administrator.", "Execute como administrador.");
                errorDetails.Visibility = Visibility.Visible;
                return;
            }
            // Expected to throw for an unacceptable redirect URI. The catch below then shows the
            // error and `ready` stays false.
            OAuthRequest.ValidateRedirect(settings.OAuthRedirectUri);
            ready = true;
            ClearError();
            // From now on, later reloads keep whatever the user has typed.
            preserveDefaults = true;
        }
        catch (Exception ex) { ShowError(T("Unable to read deployment configuration.", "Não foi possível ler a configuração da instalação."), ex); }
    }

    /// <summary>
    /// Forgets the API client, HTTP client and OAuth session, then rebuilds the log's masking list.
    /// </summary>
    private void ClearLocalSession()
    {
        api = null;
        http?.Dispose();
        http = null;
        session?.Dispose();
        session = null;
        // The masking list is reset, but secrets from an existing provisioning result are
        // protected again so they stay hidden in later log output and error details.
        log.ClearProtectedValues();
        log.Protect(result?.TunnelToken);
        log.Protect(result?.ServiceToken?.ClientSecret);
    }

    /// <summary>
    /// Runs the browser OAuth sign-in with a five-minute limit, verifies access to the configured
    /// account and zone, and only then publishes the session and API service. Any failure revokes
    /// the token that was obtained and leaves no session behind.
    /// </summary>
    private async Task SignInAsync()
    {
        // Ignored while the configuration is not ready or another operation is running, so double
        // clicks cannot start two flows.
        if (!ready || busy || authenticating) return;
        ClearError();
        authenticating = true;
        authCancellation = new(TimeSpan.FromMinutes(5));
        var ct = authCancellation.Token;
        OAuthSession? candidate = null;
        // Redraws at once so the progress bar and the "Cancel sign-in" button appear while the
        // browser is open.
        Render();
        try
        {
            // An existing session is revoked before a new one is requested, so the old grant does
            // not stay active.
            if (session is not null) await session.RevokeAsync(ct);
            ClearLocalSession();
            // The callback opens the authorization URL in the default browser through the shell.
            // Cancelling `ct` (button, timeout or window close) ends the wait for the callback.
            candidate = await oauth.SignInAsync(
                settings!,
                uri => Process.Start(new ProcessStartInfo(uri.AbsoluteUri)
                {
                    UseShellExecute = true
                }),
                ct
            );
            // Handler chain: the bearer handler adds the candidate's token, the logging handler
            // records traffic to the shared log, and the innermost handler sends the request
            // without redirects or cookies.
            http = new HttpClient(new OAuthBearerHandler(candidate,
                new HttpLoggingHandler(log, new HttpClientHandler
                {
                    // Never replay the bearer token to another origin.
                    AllowAutoRedirect = false,
                    UseCookies = false
                })))
            {
                // Relative API paths resolve against the configured base URL, and each request is
                // limited to 30 seconds.
                BaseAddress = new Uri(settings!.ApiBaseUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };
            // The token is not trusted until this check succeeds against the configured resources.
            // A failure leaves `session` null, so `finally` revokes the candidate.
            await OAuthAccessVerifier.VerifyAsync(http, settings!, ct);
            ct.ThrowIfCancellationRequested();
            // Ownership moves from `candidate` to `session`. Nulling `candidate` stops the
            // `finally` block from revoking the token that now belongs to the session.
            session = candidate;
            candidate = null;
            api = new CloudflareApiService(
                "oauth-session",
                settings!.AccountId,
                settings!.ZoneId,
                settings!.Domain,
                http,
                log
            );
            log.Write("Cloudflare OAuth sign-in completed; configured resources verified.");
        }
        catch (OperationCanceledException)
        {
            // Marks the error as a cancel, so closing now reports Cancelled rather than Failed.
            userCancelled = true;
            error.Text = T("Sign-in was cancelled or timed out. You can try again.", "O início de sessão foi cancelado ou excedeu o tempo limite. Pode tentar novamente.");
        }
        catch (OAuthException ex)
        {
            ShowOAuthError(ex);
        }
        catch (Exception ex) when (ex is HttpRequestException or System.ComponentModel.Win32Exception)
        {
            ShowError(T("Unable to complete browser sign-in. Check your connection and try again.", "Não foi possível concluir o início de sessão. Verifique a ligação e tente novamente."), new OAuthException("sign_in_failed"));
        }
        catch (Exception)
        {
            // Any other failure also maps to the generic sign-in message through the default
            // branch of `ShowOAuthError`.
            ShowOAuthError(new OAuthException("sign_in_failed"));
        }
        finally
        {
            // A token obtained before a failure or cancel is revoked with its own ten-second
            // limit, because `ct` may already be cancelled.
            if (candidate is not null)
            {
                using var cleanup = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                await candidate.RevokeAsync(cleanup.Token);
                candidate.Dispose();
            }
            // Without a verified session, the half-built HTTP client and API service are
            // discarded.
            if (session is null) ClearLocalSession();
            authCancellation.Dispose();
            authCancellation = null;
            authenticating = false;
            Render();
            // The user asked to close during sign-in. `OnClosing` has already stored the outcome,
            // so closing is allowed through.
            if (closeRequested)
            {
                allowClose = true;
                Close();
            }
        }
    }

    /// <summary>
    /// Revokes the session at Cloudflare with a ten-second limit and then always clears local
    /// credentials. When closing, it shows any remaining warning before allowing the close.
    /// </summary>
    private async Task SignOutAsync(bool closeWhenDone = false)
    {
        if (busy || authenticating) return;
        // Reuses the sign-in flag, so navigation and a second sign-out are blocked while
        // revocation runs.
        authenticating = true;
        ClearError();
        Render();
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // A false result from `RevokeAsync` means Cloudflare did not confirm revocation. The
            // user is told to revoke the grant manually, while local credentials are still cleared
            // below.
            if (session is not null && !await session.RevokeAsync(timeout.Token))
                ShowOAuthError(new("revocation_failed"));
        }
        finally
        {
            ClearLocalSession();
            authenticating = false;
            Render();
            if (closeWhenDone || closeRequested)
            {
                // A pending error, such as a failed revocation, is shown in a message box because
                // the window is about to disappear.
                if (!string.IsNullOrEmpty(error.Text))
                    MessageBox.Show(this, error.Text, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                allowClose = true;
                Close();
            }
        }
    }

    /// <summary>
    /// Maps OAuth reason codes to localized guidance, and shows the exception in the technical
    /// details. Unknown codes get the generic sign-in failure text.
    /// </summary>
    private void ShowOAuthError(OAuthException ex)
    {
        var message = ex.Reason switch
        {
            "access_denied" => T("Cloudflare denied authorization. Check the support account's membership and requested permissions.", "O Cloudflare recusou a autorização. Verifique a associação da conta de suporte e as permissões solicitadas."),
            "invalid_scope" => T("Cloudflare rejected a requested scope. Check the scope ID in Technical details against the OAuth client's registered permissions.", "O Cloudflare rejeitou um âmbito solicitado. Compare o ID nos Detalhes técnicos com as permissões registadas no cliente OAuth."),
            "invalid_client" or "unauthorized_client" => T("Cloudflare rejected this OAuth client. Check the client ID, PKCE configuration and private-client account membership.", "O Cloudflare rejeitou este cliente OAuth. Verifique o ID, a configuração PKCE e a associação à conta do cliente privado."),
            "server_error" or "temporarily_unavailable" => T("Cloudflare could not complete authorization. Wait briefly and try signing in again.", "O Cloudflare não conseguiu concluir a autorização. Aguarde um pouco e tente iniciar sessão novamente."),
            "missing_scopes" => T("The OAuth client did not grant all required permissions. Select account-level Access Read/Edit (access.read/access.write), DNS, Service Tokens and Connectors; zone-access is insufficient.", "O cliente OAuth não concedeu todas as permissões. Selecione Access Read/Edit ao nível da conta (access.read/access.write), DNS, Service Tokens e Connectors; zone-access não é suficiente."),
            "account_access_write_denied" => T("Cloudflare denied creation of an account-level Access application. In the OAuth client, select Read/Edit on the row named Access, then sign out and sign in again. The technician also needs account-level Access administration rights. Consult the log for rollback results before retrying.", "O Cloudflare recusou a criação de uma aplicação Access ao nível da conta. No cliente OAuth, selecione Read/Edit na linha Access e termine e reinicie a sessão. O técnico também necessita de permissões de administração Access ao nível da conta. Consulte o registo de reposição antes de tentar novamente."),
            "callback_unavailable" => T("The local sign-in port is unavailable. Close another instance of this app and retry.", "A porta local de início de sessão não está disponível. Feche outra instância desta aplicação e tente novamente."),
            "invalid_redirect" => T("OAuthRedirectUri must be an HTTP URL on 127.0.0.1, with a port above 1023 and a path ending in /. Register that exact URL in Cloudflare.", "OAuthRedirectUri deve ser um URL HTTP em 127.0.0.1, com porta superior a 1023 e caminho terminado em /. Registe exatamente esse URL no Cloudflare."),
            "resource_access_denied" => T("This sign-in cannot access the configured account or DNS zone. Select the correct account and check the technician's permissions.", "Esta sessão não tem acesso à conta ou zona DNS configurada. Selecione a conta correta e verifique as permissões do técnico."),
            "session_expired" => T("Your Cloudflare session has expired. Go back to Preparation and sign in again; your inputs are retained.", "A sessão Cloudflare expirou. Regresse à Preparação e inicie sessão novamente; os dados introduzidos mantêm-se."),
            "revocation_failed" => T("Local credentials were cleared, but Cloudflare could not confirm revocation. Revoke this application's authorization from your Cloudflare profile.", "As credenciais locais foram removidas, mas o Cloudflare não confirmou a revogação. Revogue a autorização desta aplicação no seu perfil Cloudflare."),
            _ => T("Cloudflare sign-in failed. Check the client ID, exact redirect URL, required scopes, and private-client account membership.", "O início de sessão Cloudflare falhou. Verifique o ID do cliente, URL de retorno exato, âmbitos obrigatórios e associação à conta do cliente privado.")
        };
        // The exception keeps the reason code, so the details expander shows which case was
        // chosen.
        ShowError(message, ex);
    }

    /// <summary>
    /// Removes the visible error and its details and resets the cancel marker. Each navigation and
    /// operation starts from here.
    /// </summary>
    private void ClearError()
    {
        userCancelled = false;
        error.Text = "";
        details.Text = "";
        errorDetails.IsExpanded = false;
        errorDetails.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Shows a message with sanitized exception text and also writes the message, exception type
    /// and exception message to the activity log.
    /// </summary>
    private void ShowError(string message, Exception exception)
    {
        error.Text = message;
        // Passed through the log's sanitizer, so protected values are masked in the exception text
        // shown in the details expander.
        details.Text = log.Sanitize(exception.ToString());
        errorDetails.Visibility = Visibility.Visible;
        log.Write($"{message} {exception.GetType().Name}: {exception.Message}");
    }

    /// <summary>
    /// Adds a page title and its explanatory paragraph to the page body.
    /// </summary>
    private void Heading(string title, string subtitle)
    {
        body.Children.Add(new TextBlock { Text = title, FontSize = 27, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        Note(subtitle);
    }

    private void Note(string text) => body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new(0, 10, 0, 14), LineHeight = 23 });

    private void AddressNameInput()
    {
        var input = new TextBox
        {
            Text = State.Serial,
            Padding = new(9),
            MinWidth = 160,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetName(input, T("Address name", "Nome do endereço"));
        input.TextChanged += (_, _) => State.Serial = input.Text.Trim();
        // Before settings are loaded, the suffix shows the localized word for "domain" instead of
        // a real domain.
        var domain = string.IsNullOrWhiteSpace(settings?.Domain)
            ? T("domain", "domínio")
            : settings.Domain;
        var row = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new(0, 8, 0, 0)
        };
        // Three columns: fixed-width prefix, stretching text box and fixed-width suffix. The
        // prefix stays in the default column 0.
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        var prefix = AddressAffix("https://", after: false);
        var suffix = AddressAffix("." + domain, after: true);
        Grid.SetColumn(input, 1);
        Grid.SetColumn(suffix, 2);
        row.Children.Add(prefix);
        row.Children.Add(input);
        row.Children.Add(suffix);
        body.Children.Add(row);
    }

    /// <summary>
    /// Label shown before or after the address input. `after` decides which side gets the 8-pixel
    /// gap, so the text always sits 8 pixels from the input.
    /// </summary>
    private static TextBlock AddressAffix(string text, bool after) => new()
    {
        Text = text,
        FontSize = 16,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = after ? new(8, 0, 0, 0) : new(0, 0, 8, 0)
    };

    /// <summary>
    /// Adds a labelled text box whose raw text goes to `changed` on every edit. The box is returned
    /// so the caller can disable it.
    /// </summary>
    private TextBox Input(string label, string value, Action<string> changed)
    {
        body.Children.Add(new TextBlock { Text = label, Margin = new(0, 14, 0, 6) });
        var input = new TextBox { Text = value, Padding = new(9), HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetName(input, label);
        input.TextChanged += (_, _) => changed(input.Text);
        body.Children.Add(input);
        return input;
    }

    /// <summary>
    /// Adds a wrapped-label check box that reports true on Checked and false on Unchecked. It is
    /// returned so callers can link other controls to it.
    /// </summary>
    private CheckBox Choice(string label, bool value, Action<bool> changed)
    {
        var box = new CheckBox
        {
            Content = new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap },
            IsChecked = value,
            Margin = new(0, 12, 0, 8)
        };
        box.Checked += (_, _) => changed(true);
        box.Unchecked += (_, _) => changed(false);
        body.Children.Add(box);
        return box;
    }

    /// <summary>
    /// Rebuilds the whole window from the current fields: step rail, page for `step`, error area
    /// and footer buttons. Every state change calls it, so controls must not hold state that
    /// `State` does not also keep.
    /// </summary>
    internal void Render()
    {
        // The Access page does not exist for SmartMcp, so a stale step 3 moves on to Review.
        if (State.IsSmartMcp && step == 3) step = 4;
        body.Children.Clear();
        steps.Children.Clear();
        footer.Children.Clear();
        // The old activity box is detached here. The log handler only writes to a box created by
        // this render.
        activityBox = null;
        language.IsEnabled = !IsBusy;
        var labels = pt
            ? new[] { "Preparação", "Aplicação", "Ligação", "Acesso", "Revisão", "Resultado" }
            : new[] { "Preparation", "Application", "Connection", "Access", "Review", "Result" };
        // Removal shows only Preparation, Review and Result. SmartMcp hides Access. Example: for
        // SmartMcp the visible indexes are 0, 1, 2, 4, 5, so Review is numbered "04".
        var visible = Removing
            ? new[] { 0, 4, 5 }
            : Enumerable.Range(0, labels.Length)
                .Where(i => !State.IsSmartMcp || i != 3)
                .ToArray();
        for (var display = 0; display < visible.Length; display++)
        {
            var index = visible[display];
            steps.Children.Add(new TextBlock
            {
                Text = $"{display + 1:00}   {labels[index]}",
                FontWeight = index == step ? FontWeights.Bold : FontWeights.Normal,
                Opacity = index == step ? 1 : .65,
                Margin = new(0, 14, 0, 14)
            });
        }
        diagnostics.Content = T("Advanced diagnostics", "Diagnóstico avançado");
        diagnostics.IsEnabled = !IsBusy;
        switch (step)
        {
            case 0:
                if (Removing) Heading(T("Remove remote access", "Remover o acesso remoto"), T("Delete the Cloudflare tunnel, DNS record and Access settings of this installation.", "Elimine o túnel Cloudflare, o registo DNS e as definições Access desta instalação."));
                else Heading(T("Publish your application", "Publique a sua aplicação"), T("Set up remote access to GalroVan, SmartMCP or another local web application on this Windows machine.", "Configure o acesso remoto ao GalroVan, SmartMCP ou outra aplicação web local neste computador Windows."));
                Note(ready ? T("✓ Deployment configuration loaded. Administrator access confirmed.", "✓ Configuração carregada. Acesso de administrador confirmado.") : T("Non-secret settings are supplied with deployment. Cloudflare credentials are never read from configuration.", "As opções não secretas são fornecidas com a instalação. As credenciais Cloudflare nunca são lidas da configuração."));
                // The domain is only known once the configuration has loaded without problems.
                if (ready)
                    Note(T("Domain", "Domínio") + ": " + settings!.Domain);
                if (authenticating)
                {
                    Note(T("Complete sign-in in your browser. Cloudflare handles your password and MFA. This app does not ask for them.", "Conclua o início de sessão no navegador. O Cloudflare gere a palavra-passe e MFA. Esta aplicação não os solicita."));
                    body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6 });
                }
                else if (HasSession)
                {
                    Note(T("✓ Signed in. Access to the configured account and zone was verified. Credentials stay in memory for this session.", "✓ Sessão iniciada. Acesso à conta e zona configuradas verificado. As credenciais ficam apenas na memória durante esta sessão."));
                    body.Children.Add(Button(T("Sign out", "Terminar sessão"), () => SignOutAsync()));
                }
                else
                {
                    Note(T("Sign in with your support Cloudflare account. The browser will ask for MFA when required by your account. No API token needs to be pasted or saved.", "Inicie sessão com a sua conta Cloudflare de suporte. O navegador solicita MFA quando exigido pela conta. Não precisa de colar nem guardar um token de API."));
                    // The returned task is discarded. `SignInAsync` reports its own errors on the
                    // page.
                    var signIn = Button(T("Sign in with Cloudflare", "Iniciar sessão com Cloudflare"), () => _ = SignInAsync());
                    signIn.IsEnabled = ready;
                    body.Children.Add(signIn);
                    body.Children.Add(Button(T("Check configuration again", "Verificar configuração novamente"), () =>
                    {
                        LoadConfiguration();
                        Render();
                    }));
                }
                break;
            case 1:
                Heading(T("Choose your application", "Escolha a sua aplicação"), T("Type only the first part of the address. https:// and the domain are added automatically.", "Escreva só a primeira parte do endereço. O https:// e o domínio são acrescentados automaticamente."));
                AddressNameInput();
                Note(T("Letters, numbers and hyphens; 1–64 characters. Do not type https:// or the domain.", "Letras, números e hífen; 1–64 caracteres. Não escreva https:// nem o domínio."));
                var product = new ComboBox { Margin = new(0, 12, 0, 12), Padding = new(9) };
                AutomationProperties.SetName(product, T("Application", "Aplicação"));
                product.Items.Add("GalroVan");
                product.Items.Add("SmartMCP");
                if (!launch.FromInstaller)
                    product.Items.Add(T("Standalone (other local app)", "Autónoma (outra aplicação local)"));
                // The enum value doubles as the combo index: 0 and 1 for the two fixed products, 2
                // for Standalone. Standalone is missing when launched from the installer.
                product.SelectedIndex = (int)State.Product;
                // An installer that fixed the product locks the choice.
                product.IsEnabled = launch.SmartMcp is null;
                // `SelectProduct` may change product-dependent defaults, so the page is rebuilt to
                // show them.
                product.SelectionChanged += (_, _) => { State.SelectProduct((Product)product.SelectedIndex, settings); Render(); };
                body.Children.Add(product);
                if (State.IsStandalone) Note(T("Publishes any web application listening on this machine. Cloudflare Access protects it with email login by default.", "Publica qualquer aplicação web à escuta neste computador. Por omissão, o Cloudflare Access protege-a com autenticação por email."));
                break;
            case 2:
                // Standalone apps are published by port on localhost only. The other products take
                // a full local URL.
                if (State.IsStandalone)
                {
                    Heading(T("Local connection", "Ligação local"), T("Type the port where the application is listening on this machine. Only localhost can be published.", "Escreva a porta onde a aplicação está à escuta neste computador. Só é possível publicar o localhost."));
                    Input(T("Port (1–65535)", "Porta (1–65535)"), State.Port, value => State.Port = value.Trim());
                    Choice(T("The application uses HTTPS", "A aplicação utiliza HTTPS"), State.Https, value => State.Https = value);
                    Note(T("Self-signed certificates are accepted for the local connection.", "São aceites certificados autoassinados na ligação local."));
                    break;
                }
                // An installer-supplied address is shown read-only so the user cannot change where
                // the service listens.
                var preset = launch.Address is not null;
                Heading(T("Local connection", "Ligação local"), preset
                    ? T("The installer already set the full local URL. It is where the service is listening on this machine, not the public address.", "O instalador já definiu o URL local completo. É onde o serviço está à escuta nesta máquina, não o endereço público.")
                    : T("Type the full local URL, for example http://localhost:6060. It is where the service is listening on this machine, not the public address.", "Escreva o URL local completo, por exemplo http://localhost:6060. É onde o serviço está à escuta nesta máquina, não o endereço público."));
                Input(T("Full local URL", "URL local completo"), State.Address, value => State.Address = value.Trim()).IsEnabled = !preset;
                break;
            case 3:
                Heading(T("Access options", "Opções de acesso"), State.IsSmartMcp ? T("SmartMCP uses its own OAuth login. Cloudflare Access is bypassed for this hostname.", "O SmartMCP utiliza autenticação OAuth própria. O Cloudflare Access é ignorado neste endereço.") : State.IsStandalone ? T("Choose who can reach this application. Email login is recommended when the application has no login of its own.", "Escolha quem pode aceder a esta aplicação. A autenticação por email é recomendada quando a aplicação não tem autenticação própria.") : T("Choose the same access policies available in the console.", "Escolha as políticas de acesso disponíveis na consola."));
                if (!State.IsSmartMcp)
                {
                    Choice(T("Dedicated service token for machine-to-machine access", "Token dedicado para acesso entre aplicações"), State.ServiceToken, value => State.ServiceToken = value);
                    var emailPolicy = Choice(T("Email domain login for browser access", "Autenticação por domínio de email no navegador"), State.EmailPolicy, value => State.EmailPolicy = value);
                    var domains = Input(State.IsStandalone ? T("Allowed email domains (comma separated, required)", "Domínios de email permitidos (separados por vírgulas, obrigatório)") : T("Allowed email domains (comma separated, optional)", "Domínios de email permitidos (separados por vírgulas, opcional)"), State.EmailDomains, value => State.EmailDomains = value);
                    // The domain box follows the email policy check box at once, without a
                    // rebuild, through the two handlers below.
                    domains.IsEnabled = State.EmailPolicy;
                    emailPolicy.Checked += (_, _) => domains.IsEnabled = true;
                    emailPolicy.Unchecked += (_, _) => domains.IsEnabled = false;
                    Choice(T("Bypass Cloudflare Access for the entire hostname", "Ignorar o Cloudflare Access em todo o endereço"), State.Bypass, value => State.Bypass = value);
                    Note(State.IsStandalone ? T("⚠ Bypass makes the application public on the internet. Use it only if the application has its own login.", "⚠ A opção de ignorar torna a aplicação pública na internet. Utilize-a apenas se a aplicação tiver autenticação própria.") : T("Bypass makes the hostname public at Cloudflare. The application's own authentication still applies.", "A opção de ignorar torna o endereço público no Cloudflare. A autenticação da própria aplicação mantém-se."));
                    if (!State.IsStandalone)
                    {
                        Choice(T("Expose /swagger publicly", "Disponibilizar /swagger publicamente"), State.Swagger, value => State.Swagger = value);
                        Note(T("The Swagger specification becomes public. API calls still require their configured authentication.", "A especificação Swagger torna-se pública. As chamadas à API continuam a exigir a autenticação configurada."));
                    }
                }
                break;
            case 4:
                // Removal review lists what will be looked up. While busy, it shows progress and
                // the live activity log.
                if (Removing)
                {
                    Heading(busy ? T("Removing…", "A remover…") : T("Review the removal", "Reveja a remoção"), busy ? T("Keep this window open until the removal finishes.", "Mantenha esta janela aberta até terminar a remoção.") : T("Cloudflare is checked for this address before anything is deleted. You confirm the exact list first.", "O Cloudflare é verificado para este endereço antes de eliminar. Confirma primeiro a lista exata."));
                    Note(RemovalReviewText());
                    if (!busy) Note(T("Deleted resources cannot be restored. Assistants and clients using this address stop working. Other tunnels are not touched.", "Os recursos eliminados não podem ser repostos. Os assistentes e clientes que usam este endereço deixam de funcionar. Os outros túneis não são alterados."));
                    if (busy)
                    {
                        body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new(0, 12, 0, 18) });
                        // Seeded with the lines already queued, so the log handler can keep
                        // appending live output from this box on.
                        activityBox = ReadOnlyText(string.Join(Environment.NewLine, activity), 230);
                        body.Children.Add(new Expander { Header = T("Technical activity", "Atividade técnica"), IsExpanded = true, Content = activityBox });
                    }
                    break;
                }
                Heading(busy ? T("Provisioning…", "A configurar…") : T("Review your setup", "Reveja a configuração"), busy ? T("Keep this window open until provisioning and any rollback finish.", "Mantenha esta janela aberta até terminar a configuração e eventual reposição.") : T("Check these settings before making changes.", "Verifique estas opções antes de aplicar alterações."));
                Note(ReviewText());
                if (State.IsSmartMcp)
                    Note(T("SmartMCP uses its own OAuth login. Cloudflare Access is bypassed for this hostname.", "O SmartMCP utiliza autenticação OAuth própria. O Cloudflare Access é ignorado neste endereço."));
                // A Standalone app with no policy selected is denied to everyone by Access, so the
                // review warns about it.
                if (State.IsStandalone && State.NoPolicy)
                    Note(T("⚠ No access policy is selected. Cloudflare Access will deny everyone until a policy is added in Zero Trust.", "⚠ Nenhuma política de acesso selecionada. O Cloudflare Access recusa todos os acessos até ser adicionada uma política no Zero Trust."));
                if (!busy)
                    Note(T("Existing resources are reviewed before changes begin. Reused tunnels keep their service address. Each new local connection gets its own Windows service and log file. Other tunnels keep running.", "Os recursos existentes são revistos antes de iniciar as alterações. Os túneis reutilizados mantêm o endereço do serviço. Cada nova ligação local tem o seu próprio serviço Windows e ficheiro de registo. Os outros túneis continuam ativos."));
                if (busy)
                {
                    body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new(0, 12, 0, 18) });
                    activityBox = ReadOnlyText(string.Join(Environment.NewLine, activity), 230);
                    body.Children.Add(new Expander { Header = T("Technical activity", "Atividade técnica"), IsExpanded = true, Content = activityBox });
                }
                break;
            // The `when` guard must come before the plain `case 5`, or removal results would
            // render the provisioning result page.
            case 5 when Removing:
                // An empty `Found` list means nothing matched the address, so the heading says
                // nothing was deleted.
                Heading(T("Remote access removed", "Acesso remoto removido"), removal!.Found.Count == 0 ? T("Nothing was found in Cloudflare for this address. There was nothing to delete.", "Não foi encontrado nada no Cloudflare para este endereço. Não havia nada a eliminar.") : T("These resources were deleted:", "Foram eliminados estes recursos:"));
                if (removal.Deleted.Count > 0) Note(ResourceList(removal.Deleted));
                break;
            case 5:
                // Three headings: a new tunnel; a reused tunnel with a newly installed local
                // service; or both reused.
                Heading(T("Setup complete", "Configuração concluída"), result!.IsNewProvisioning ? T("A new tunnel was provisioned and its local service installed.", "Foi criado um novo túnel e instalado o serviço local.") : result.LocalServiceInstalled ? T("The existing tunnel was reused and its local service installed. Its service address stayed unchanged.", "Foi reutilizado o túnel existente e instalado o serviço local. O endereço do serviço manteve-se.") : T("The existing tunnel and local service were reused. The service address stayed unchanged.", "Foram reutilizados o túnel e o serviço local existentes. O endereço do serviço manteve-se."));
                ShowConnectionTest();
                ShowResults();
                break;
        }
        errorDetails.Header = T("Technical details", "Detalhes técnicos");
        body.Children.Add(error);
        body.Children.Add(errorDetails);
        // Cancel stays available during sign-in, even though all other footer buttons are hidden
        // while busy.
        if (authenticating && authCancellation is not null)
            footer.Children.Add(Button(T("Cancel sign-in", "Cancelar início de sessão"), () => authCancellation?.Cancel()));
        if (!IsBusy)
        {
            // Back exists only on the middle pages. Preparation has nothing before it, and Result
            // cannot go back.
            if (step is > 0 and < 5) footer.Children.Add(Button(T("Back", "Anterior"), Back));
            if (step == 5 && Removing)
            {
                footer.Children.Add(Button(T("Finish", "Concluir"), Close));
            }
            else if (step == 5)
            {
                // "Set up another" is offered only to standalone launches. Installer runs end with
                // Finish.
                if (!launch.FromInstaller)
                    footer.Children.Add(Button(T("Set up another", "Configurar outra"), Reset));
                footer.Children.Add(Button(launch.FromInstaller ? T("Finish", "Concluir") : T("Close", "Fechar"), Close));
            }
            else
            {
                var next = Button(
                    step == 4 ? (Removing ? T("Remove", "Remover") : T("Provision", "Configurar")) : T("Next", "Seguinte"),
                    () => _ = NextAsync());
                next.IsDefault = true;
                // Leaving Preparation needs a loaded configuration and a usable session. Later
                // pages check their inputs in `NextAsync` instead.
                next.IsEnabled = step != 0 || (ready && HasSession);
                footer.Children.Add(next);
            }
        }
    }

    /// <summary>
    /// Localized yes/no for the review summary and results.
    /// </summary>
    private string YesNo(bool value) => value ? T("Yes", "Sim") : T("No", "Não");
    /// <summary>
    /// Display name of the selected product. Standalone is translated; any other value falls back
    /// to the default product name.
    /// </summary>
    private string ProductName => State.Product switch
    {
        Product.SmartMcp => "SmartMCP",
        Product.Standalone => T("Standalone", "Autónoma"),
        _ => "GalroVan"
    };

    /// <summary>
    /// Review summary. Email domains appear only when the email policy is active, and the Swagger
    /// line is left out for Standalone.
    /// </summary>
    private string ReviewText() =>
        $"{T("Application", "Aplicação")}: {ProductName}\n" +
        $"{T("Address name", "Nome do endereço")}: {State.Serial}\n" +
        $"https://{State.Serial}.{settings!.Domain}\n" +
        $"{T("Requested local address", "Endereço local solicitado")}: {State.ServiceAddress}\n\n" +
        $"{T("Service token", "Token de serviço")}: {YesNo(State.UseToken)}\n" +
        $"{T("Email domains", "Domínios de email")}: {(State.UseEmail ? State.EmailDomains : "—")}\n" +
        $"{T("Hostname bypass", "Ignorar Access no endereço")}: {YesNo(State.UseBypass)}" +
        (State.IsStandalone ? "" : $"\n{T("Public Swagger", "Swagger público")}: {YesNo(State.UseSwagger)}");

    /// <summary>
    /// Removal summary. With no tunnel ID from the installer, the tunnel will be looked up by
    /// address.
    /// </summary>
    private string RemovalReviewText() =>
        $"{T("Application", "Aplicação")}: {(State.IsSmartMcp ? "SmartMCP" : "GalroVan")}\n" +
        $"https://{State.Serial}.{settings!.Domain}\n" +
        $"{T("Tunnel ID", "ID do túnel")}: {launch.TunnelId ?? T("found by address", "procurado pelo endereço")}";

    /// <summary>
    /// Localized label for a resource kind. Any kind not listed is shown as a Windows service.
    /// </summary>
    private string ResourceName(ConflictResource resource) => resource switch
    {
        ConflictResource.Tunnel => T("Tunnel", "Túnel"),
        ConflictResource.DnsRecord => T("DNS record", "Registo DNS"),
        ConflictResource.AccessApplication => T("Access application", "Aplicação Access"),
        ConflictResource.SwaggerAccessApplication => T("Swagger Access application", "Aplicação Access do Swagger"),
        ConflictResource.ServiceToken => T("Service token", "Token de serviço"),
        _ => T("Windows service", "Serviço Windows")
    };

    /// <summary>
    /// One bullet line per resource, for example "• DNS record: name". Used for the removal
    /// confirmation and for results.
    /// </summary>
    private string ResourceList(IEnumerable<ProvisioningConflict> items) =>
        string.Join(Environment.NewLine, items.Select(item => "• " + ResourceName(item.Resource) + ": " + item.Name));

    /// <summary>
    /// Goes back one page, jumping back to step 0 in removal mode and skipping Access for SmartMcp.
    /// It is ignored while busy and on the first and last pages.
    /// </summary>
    internal void Back()
    {
        if (IsBusy || step <= 0 || step >= 5) return;
        ClearError();
        // Example: SmartMcp on Review (4) goes back to Connection (2); other products go to Access
        // (3).
        step = Removing ? 0 : State.IsSmartMcp && step == 4 ? 2 : step - 1;
        Render();
    }

    /// <summary>
    /// Validates the current page, then moves forward. On Review it runs provisioning, or hands
    /// over to `RemoveAsync` in removal mode, and moves to Result on success.
    /// </summary>
    internal async Task NextAsync()
    {
        if (IsBusy) return;
        ClearError();
        // A second guard besides the disabled button, for callers such as tests that invoke Next
        // directly.
        if (step == 0 && (!ready || !HasSession)) return;
        if (Removing && step == 0)
        {
            // Removal skips the input pages, so the installer's address name is checked here
            // instead.
            if (!State.ValidSerial)
            {
                error.Text = T("The installer supplied an invalid address name.", "O instalador indicou um nome de endereço inválido.");
                return;
            }
            step = 4;
            Render();
            return;
        }
        if (Removing && step == 4)
        {
            await RemoveAsync();
            return;
        }
        // The address-name rule shown is 1–64 letters, numbers or hyphens, enforced by
        // `State.ValidSerial`.
        if (step == 1 && !State.ValidSerial) { error.Text = T("Type only the first part: 1–64 letters, numbers or hyphens, without https:// or the domain.", "Escreva só a primeira parte: 1–64 letras, números ou hífen, sem https:// nem o domínio."); return; }
        if (step == 2 && !State.ValidAddress) { error.Text = State.IsStandalone ? T("Enter a port number from 1 to 65535.", "Introduza um número de porta entre 1 e 65535.") : T("Enter a valid HTTP/HTTPS address without credentials or a fragment.", "Introduza um endereço HTTP/HTTPS válido, sem credenciais nem fragmento."); return; }
        if (step == 3 && !State.ValidDomains)
        {
            error.Text = State.IsStandalone && string.IsNullOrWhiteSpace(State.EmailDomains) ? T("Email login needs at least one email domain, such as company.com.", "A autenticação por email necessita de pelo menos um domínio de email, como empresa.pt.") : T("Enter email domains separated by commas, such as company.com.", "Introduza domínios de email separados por vírgulas, como empresa.pt.");
            return;
        }
        if (step < 4)
        {
            // SmartMcp jumps from Connection (2) straight to Review (4). Every other case moves
            // one page ahead.
            step = State.IsSmartMcp && step == 2 ? 4 : step + 1;
            Render();
            return;
        }
        if (step != 4) return;
        // The token may have expired while the user filled in the pages, so the wizard returns to
        // Preparation with the inputs kept.
        if (!HasSession)
        {
            step = 0;
            ShowOAuthError(new("session_expired"));
            Render();
            return;
        }
        busy = true;
        // The activity panel shows only this run's log lines.
        activity.Clear();
        Render();
        try
        {
            // A bypass for the whole hostname needs an explicit OK. Returning here still runs
            // `finally`, which clears `busy` and renders.
            if (State.UseBypass && !State.IsSmartMcp &&
                MessageBox.Show(this, T("The entire hostname will bypass Cloudflare Access authentication. Continue?", "Todo o endereço irá ignorar a autenticação do Cloudflare Access. Continuar?"), T("Public access", "Acesso público"), MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;
            // Runs on the thread pool so the UI stays responsive. Conflict prompts are marshalled
            // back to the dispatcher and shown as modal dialogs, and each user choice is returned
            // to the service.
            result = await Task.Run(() => api!.ProvisionClientWithConflictsAsync(
                State.Serial,
                State.ServiceAddress,
                async (conflict, ct) => await Dispatcher.InvokeAsync(() =>
                {
                    var window = new ConflictWindow(conflict, pt) { Owner = this };
                    window.ShowDialog();
                    return window.Choice;
                }).Task,
                    email: string.IsNullOrWhiteSpace(State.EmailDomains) ? null : State.EmailDomains,
                    serviceToken: State.UseToken,
                    publicPolicy: State.UseEmail,
                    bypassPolicy: State.UseBypass,
                    publicSwaggerEnabled: State.UseSwagger,
                    accountAccess: State.UseToken));
            // New secrets are masked in all later log output and error details before anything
            // else can log them.
            log.Protect(result.TunnelToken);
            log.Protect(result.ServiceToken?.ClientSecret);
            step = 5;
        }
        catch (OAuthException ex) { ShowOAuthError(ex); }
        catch (OperationCanceledException) { userCancelled = true; error.Text = T("Provisioning cancelled.", "Configuração cancelada."); }
        catch (Exception ex) { ShowError(T("Provisioning failed. Review the details before retrying. Approved deletions cannot be undone. Check the activity log for rollback results.", "A configuração falhou. Consulte os detalhes antes de tentar novamente. As eliminações aprovadas não podem ser desfeitas. Consulte o registo para verificar a reposição."), ex); }
        finally { busy = false; Render(); }
    }

    /// <summary>
    /// Deletes the tunnel, DNS record and Access resources for `State.Serial`, after the user
    /// confirms the exact list of resources found.
    /// </summary>
    private async Task RemoveAsync()
    {
        if (!HasSession)
        {
            step = 0;
            ShowOAuthError(new("session_expired"));
            Render();
            return;
        }
        busy = true;
        activity.Clear();
        Render();
        try
        {
            // The third argument is true except for SmartMcp. The callback shows the found
            // resources in a Yes/No box with Yes as default, and its answer decides whether
            // deletion proceeds.
            removal = await Task.Run(() => api!.RemoveClientAsync(
                State.Serial,
                launch.TunnelId,
                !State.IsSmartMcp,
                async (found, ct) => await Dispatcher.InvokeAsync(() =>
                    MessageBox.Show(
                        this,
                        T("Permanently delete these resources?", "Eliminar definitivamente estes recursos?") +
                        Environment.NewLine + Environment.NewLine + ResourceList(found.Found),
                        T("Remove remote access", "Remover o acesso remoto"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.Yes) == MessageBoxResult.Yes).Task));
            // Marks success for `Outcome`, since removal never sets `result`.
            removed = true;
            step = 5;
        }
        catch (OAuthException ex) { ShowOAuthError(ex); }
        catch (OperationCanceledException)
        {
            userCancelled = true;
            error.Text = T("Removal cancelled. Nothing was deleted.", "Remoção cancelada. Nada foi eliminado.");
        }
        catch (RemovalException ex)
        {
            // Keeps the partial status and names the resource kinds already deleted, e.g. "Already
            // deleted: Tunnel, DNS record." When the list is empty it says "nothing".
            removal = ex.Status;
            ShowError(T("Removal stopped. Already deleted: ", "A remoção parou. Já eliminado: ") +
                (ex.Status.Deleted.Count == 0
                    ? T("nothing", "nada")
                    : string.Join(", ", ex.Status.Deleted.Select(d => ResourceName(d.Resource)))) +
                ". " + T("Review the details, then try again or delete the rest in Cloudflare.", "Consulte os detalhes e tente novamente ou elimine o resto no Cloudflare."), ex);
        }
        catch (Exception ex) { ShowError(T("Removal failed. Nothing was deleted. Review the details before retrying.", "A remoção falhou. Nada foi eliminado. Consulte os detalhes antes de tentar novamente."), ex); }
        finally { busy = false; Render(); }
    }

    /// <summary>
    /// Read-only, wrapping and scrolling text box for copyable values and the activity log, at
    /// least 50 pixels high and at most `height`.
    /// </summary>
    private TextBox ReadOnlyText(string value, double height = 160) => new()
    {
        Text = value,
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        MaxHeight = height,
        MinHeight = 50,
        Padding = new(8)
    };

    /// <summary>
    /// Adds a labelled read-only value with a Copy button that places the exact value on the
    /// clipboard.
    /// </summary>
    private void ResultValue(string label, string value)
    {
        body.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, Margin = new(0, 14, 0, 4) });
        var row = new DockPanel();
        var copy = Button(T("Copy", "Copiar"), () => Clipboard.SetText(value));
        DockPanel.SetDock(copy, Dock.Right);
        row.Children.Add(copy);
        var box = ReadOnlyText(value, 100);
        AutomationProperties.SetName(box, label);
        row.Children.Add(box);
        body.Children.Add(row);
    }

    /// <summary>
    /// Result page content: public URL, tunnel and service details, any new service token secret,
    /// Swagger and SmartMcp connector values, and a save button.
    /// </summary>
    private void ShowResults()
    {
        ResultValue(T("Public URL", "URL público"), "https://" + result!.Hostname);
        if (State.IsStandalone && result.IsNewProvisioning)
            ResultValue(T("Local address", "Endereço local"), State.ServiceAddress);
        ResultValue(T("Tunnel ID", "ID do túnel"), result.TunnelId);
        // The service row appears when a name was reported or a new tunnel was made. Without a
        // name, it falls back to "Cloudflared-" plus the tunnel ID.
        if (result.WindowsServiceName is not null || result.IsNewProvisioning)
            ResultValue(T("Windows service", "Serviço Windows"), result.WindowsServiceName ?? "Cloudflared-" + result.TunnelId);
        Note($"{T("Email domains added", "Domínios de email adicionados")}: {result.EmailDomainsAdded}\n{T("Bypass policy added", "Política de ignorar adicionada")}: {YesNo(result.BypassPolicyAdded)}");
        if (result.ServiceToken is { } credentials)
        {
            // The secret is shown only for a token created in this run. For an existing token only
            // its ID and expiry are shown.
            if (result.ServiceTokenCreated)
            {
                Note(T("Save these credentials now. Cloudflare only returns the secret when it is created. Saved files contain the secret in plain text.", "Guarde já estas credenciais. O Cloudflare só fornece o segredo no momento da criação. Os ficheiros guardados contêm o segredo em texto simples."));
                ResultValue("CF-Access-Client-Id", credentials.ClientId);
                ResultValue("CF-Access-Client-Secret", credentials.ClientSecret);
            }
            else Note(T("The service token already exists. Its secret cannot be retrieved; use Cloudflare Zero Trust to rotate it if lost.", "O token de serviço já existe. Não é possível obter o segredo; utilize o Cloudflare Zero Trust para o renovar se o perdeu."));
            ResultValue(T("Service token ID", "ID do token de serviço"), credentials.Id);
            Note($"{T("Expires", "Validade")}: {credentials.ExpiresAt:yyyy-MM-dd}");
        }
        if (!string.IsNullOrEmpty(result.SwaggerHostname)) ResultValue(T("Public Swagger", "Swagger público"), "https://" + result.SwaggerHostname + "/");
        // Installer runs get a note that the installer applies the settings. Otherwise SmartMcp
        // users get the manual configuration values.
        if (launch.FromInstaller)
        {
            Note(T("The installer will apply these settings and restart the service. These results are saved next to this program, readable by administrators only.", "O instalador irá aplicar estas definições e reiniciar o serviço. Estes resultados ficam guardados junto deste programa, apenas legíveis por administradores."));
            if (State.IsSmartMcp)
                ResultValue(T("Connector URL", "URL do conector"), "https://" + result.Hostname + "/mcp");
        }
        else if (State.IsSmartMcp)
        {
            Note(T("In SmartMCP.ini, under [OAuth], set the following values, then restart the SmartMCP service. You can also use the installer's remote access page.", "No SmartMCP.ini, na secção [OAuth], defina os seguintes valores e reinicie o serviço SmartMCP. Também pode utilizar a página de acesso remoto do instalador."));
            ResultValue("SmartMCP.ini [OAuth]", SmartMcpOAuthSettings());
            ResultValue(T("Connector URL", "URL do conector"), "https://" + result.Hostname + "/mcp");
        }
        body.Children.Add(Button(T("Save results…", "Guardar resultados…"), SaveResults));
    }

    /// <summary>
    /// Adds the connection test button and, once a report exists, one status line for each of the
    /// local, tunnel and public checks, plus an overall verdict.
    /// </summary>
    private void ShowConnectionTest()
    {
        Note(T("⏱ The public URL usually starts working within 1–2 minutes. If it does not open yet, wait up to 5 minutes and try again. Use Test connection to see where it stands.", "⏱ Normalmente o URL público fica disponível em 1 a 2 minutos. Se ainda não abrir, aguarde até 5 minutos e tente novamente. Utilize Testar ligação para ver o estado."));
        var button = Button(
            testing ? T("Testing…", "A testar…") : T("Test connection", "Testar ligação"),
            () => _ = TestConnectionAsync());
        button.HorizontalAlignment = HorizontalAlignment.Left;
        // The button needs a test source: either the injected factory or a signed-in API service.
        button.IsEnabled = !testing && (ConnectionTestFactory != null || api != null);
        body.Children.Add(button);
        if (testing)
            body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new(0, 8, 0, 8) });
        if (connectionReport is not { } report) return;
        // The same service-name fallback as the results, used in the tunnel-disconnected hint.
        var service = result!.WindowsServiceName ?? "Cloudflared-" + result.TunnelId;
        foreach (var (label, check) in new (string Label, ConnectionCheck Check)[]
        {
            (T("Local application", "Aplicação local"), report.Local),
            (T("Tunnel", "Túnel"), report.Tunnel),
            (T("Public URL", "URL público"), report.Public)
        })
        {
            // "–" marks a skipped check, "✓" a passed one, and "⚠" anything else.
            var mark = check.Skipped ? "–" : check.Passed ? "✓" : "⚠";
            body.Children.Add(new TextBlock
            {
                Text = $"{mark} {label}: {ConnectionMessage(check, service)}",
                TextWrapping = TextWrapping.Wrap,
                Margin = new(0, 6, 0, 0)
            });
        }
        Note(report.Passed
            ? T("✓ Remote access is working.", "✓ O acesso remoto está a funcionar.")
            : T("⚠ Not working yet. It often only needs a few more minutes; test again later.", "⚠ Ainda não está a funcionar. Muitas vezes basta aguardar mais alguns minutos; volte a testar mais tarde."));
    }

    /// <summary>
    /// Localized explanation for each check outcome. Most cases append the check's detail text, and
    /// unknown outcomes show the raw detail.
    /// </summary>
    private string ConnectionMessage(ConnectionCheck check, string service) => check.Outcome switch
    {
        ConnectionOutcome.LocalOk => T("answered (" + check.Detail + ").", "respondeu (" + check.Detail + ")."),
        ConnectionOutcome.LocalUnreachable => T("not answering. Start the application, or check its address and port. (" + check.Detail + ")", "não responde. Inicie a aplicação ou verifique o endereço e a porta. (" + check.Detail + ")"),
        ConnectionOutcome.LocalTimeout => T("did not answer in time (" + check.Detail + "). Check that the application is running.", "não respondeu a tempo (" + check.Detail + "). Verifique se a aplicação está em execução."),
        ConnectionOutcome.LocalSkipped => T("not checked: the tunnel's local address could not be read.", "não verificado: não foi possível obter o endereço local do túnel."),
        ConnectionOutcome.TunnelConnected => T("the connector is connected to Cloudflare.", "o conector está ligado ao Cloudflare."),
        ConnectionOutcome.TunnelDisconnected => T("the connector is not connected yet. Wait a minute, or check that the Windows service " + service + " is running.", "o conector ainda não está ligado. Aguarde um minuto ou verifique se o serviço Windows " + service + " está em execução."),
        ConnectionOutcome.TunnelUnknown => T("could not read the tunnel status from Cloudflare.", "não foi possível obter o estado do túnel no Cloudflare."),
        ConnectionOutcome.PublicOk => T("answered (" + check.Detail + ").", "respondeu (" + check.Detail + ")."),
        ConnectionOutcome.PublicAccess => T("reachable and protected by Cloudflare Access.", "acessível e protegido pelo Cloudflare Access."),
        ConnectionOutcome.PublicDns => T("this computer cannot resolve the address yet. Wait a few minutes, run ipconfig /flushdns in a Command Prompt, or try from another network or a phone.", "este computador ainda não consegue resolver o endereço. Aguarde alguns minutos, execute ipconfig /flushdns numa Linha de Comandos ou experimente a partir de outra rede ou de um telemóvel."),
        ConnectionOutcome.PublicTunnel => T("Cloudflare cannot reach the tunnel connector yet (" + check.Detail + "). Wait a minute and try again.", "o Cloudflare ainda não consegue chegar ao conector do túnel (" + check.Detail + "). Aguarde um minuto e tente novamente."),
        ConnectionOutcome.PublicOrigin => T("Cloudflare reached the tunnel, but the local application did not answer (" + check.Detail + "). Check that the application is running.", "o Cloudflare chegou ao túnel, mas a aplicação local não respondeu (" + check.Detail + "). Verifique se a aplicação está em execução."),
        ConnectionOutcome.PublicTimeout => T("did not answer in time. Wait a few minutes and try again.", "não respondeu a tempo. Aguarde alguns minutos e tente novamente."),
        _ => T("could not be opened from this computer: " + check.Detail, "não foi possível abrir a partir deste computador: " + check.Detail)
    };

    /// <summary>
    /// Runs one connection test against the current result and stores the report only if that
    /// result is still current when the test ends.
    /// </summary>
    internal async Task TestConnectionAsync()
    {
        // Snapshots are captured so the factory and the final comparison use the result and API
        // service that existed when the test began, even if `Reset` or sign-out replaces them
        // meanwhile.
        var current = result;
        var client = api;
        // The injected factory wins. Otherwise a Cloudflare-backed test is built from the captured
        // API service and the tunnel health call.
        var factory = ConnectionTestFactory ?? (client is null || current is null
            ? null
            : () => ConnectionTest.Create(token => client.GetTunnelHealthAsync(
                  current.TunnelId, current.Hostname, token)));
        // At most one test runs at a time, and there must be a result to test.
        if (testing || current is null || factory is null) return;
        testing = true;
        connectionReport = null;
        // Stored in the field so `Reset` and closing can cancel it, and kept in a local for
        // disposal in `finally`.
        var cancellation = testCancellation = new();
        Render();
        try
        {
            using var test = factory();
            var report = await test.RunAsync(
                current.Hostname,
                current.IsNewProvisioning ? State.ServiceAddress : null,
                cancellation.Token);
            // A `Reset` during the test sets `result` to null, so a late report is thrown away
            // instead of shown on a new setup.
            if (ReferenceEquals(current, result))
            {
                connectionReport = report;
                log.Write($"Connection test {current.Hostname}: local {report.Local.Outcome} {report.Local.Detail}; " +
                          $"tunnel {report.Tunnel.Outcome} {report.Tunnel.Detail}; public {report.Public.Outcome} {report.Public.Detail}");
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            ShowError(T("The connection test could not run.", "Não foi possível executar o teste de ligação."), ex);
        }
        finally
        {
            testing = false;
            // The field is only cleared if it still points at this test's source.
            if (ReferenceEquals(testCancellation, cancellation)) testCancellation = null;
            cancellation.Dispose();
            // Skips rendering after the window has closed.
            if (!windowClosed) Render();
        }
    }

    /// <summary>
    /// The two SmartMcp settings lines. The issuer is the public https address of the new hostname.
    /// </summary>
    private string SmartMcpOAuthSettings() =>
        "OAuthEnabled=true" + Environment.NewLine +
        "OAuthIssuer=https://" + result!.Hostname;

    /// <summary>
    /// Plain-text export of the results with English labels. The client secret is included only
    /// when the token was created in this run.
    /// </summary>
    internal string ExportResults()
    {
        var line = new System.Text.StringBuilder();
        line.AppendLine($"Serial: {result!.Serial}")
            .AppendLine($"https://{result.Hostname}")
            .AppendLine($"Tunnel ID: {result.TunnelId}");
        if (State.IsStandalone && result.IsNewProvisioning)
            line.AppendLine($"Local address: {State.ServiceAddress}");
        if (result.WindowsServiceName is not null || result.IsNewProvisioning)
            line.AppendLine($"Windows service: {result.WindowsServiceName ?? "Cloudflared-" + result.TunnelId}");
        if (result.ServiceToken is { } credentials)
        {
            line.AppendLine($"Service token ID: {credentials.Id}")
                .AppendLine($"Expires: {credentials.ExpiresAt:yyyy-MM-dd}");
            if (result.ServiceTokenCreated)
                line.AppendLine($"CF-Access-Client-Id: {credentials.ClientId}")
                    .AppendLine($"CF-Access-Client-Secret: {credentials.ClientSecret}");
            else line.AppendLine(T("Existing secret cannot be retrieved.", "Não é possível obter o segredo existente."));
        }
        if (!string.IsNullOrEmpty(result.SwaggerHostname)) line.AppendLine($"Swagger: https://{result.SwaggerHostname}/");
        if (State.IsSmartMcp)
            line.AppendLine("SmartMCP.ini [OAuth]:")
                .AppendLine(SmartMcpOAuthSettings())
                .AppendLine(T("Restart the SmartMCP service after editing.", "Reinicie o serviço SmartMCP após editar."))
                .AppendLine($"Connector: https://{result.Hostname}/mcp");
        return line.ToString();
    }

    /// <summary>
    /// Asks for a file name, defaulting to the address name plus "-provisioning.txt", and writes
    /// the export as UTF-8.
    /// </summary>
    private void SaveResults()
    {
        var dialog = new SaveFileDialog
        {
            Filter = T("Text file (*.txt)|*.txt", "Ficheiro de texto (*.txt)|*.txt"),
            FileName = result!.Serial + "-provisioning.txt",
            AddExtension = true,
            DefaultExt = ".txt"
        };
        if (dialog.ShowDialog(this) == true)
        {
            File.WriteAllText(dialog.FileName, ExportResults(), System.Text.Encoding.UTF8);
        }
    }

    /// <summary>
    /// Starts another setup with the same session and settings. The user confirms first if a new
    /// secret could be lost, and returns to the Application page with an empty address name.
    /// </summary>
    private void Reset()
    {
        if (result?.ServiceTokenCreated == true &&
            MessageBox.Show(this, T("Have you saved the credentials? The secret cannot be retrieved again.", "Guardou as credenciais? Não será possível obter o segredo novamente."), Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
        // Cancelling the test and nulling `result` together stop a running test from showing its
        // report on the new setup.
        testCancellation?.Cancel();
        connectionReport = null;
        result = null;
        State.Serial = "";
        step = 1;
        ClearError();
        Render();
    }

    /// <summary>
    /// Decides whether the window may close now. The outcome fields are captured first, then
    /// closing is delayed for sign-in, refused while busy, confirmed when a new secret is unsaved,
    /// and deferred until the session has been revoked.
    /// </summary>
    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Set just before a deliberate `Close` after sign-in or sign-out cleanup, so the close
        // goes through unchanged.
        if (allowClose) return;
        // Captured before sign-out can overwrite the error text, so `Outcome` reflects the run
        // itself.
        closingError = error.Text;
        closingCancelled = userCancelled;
        // Cancelling sign-in makes `SignInAsync` revoke any partial token and then close the
        // window itself.
        if (authenticating)
        {
            e.Cancel = true;
            closeRequested = true;
            authCancellation?.Cancel();
            return;
        }
        // Provisioning or removal (with any rollback) must finish first. The close is refused with
        // a message.
        if (busy) { e.Cancel = true; MessageBox.Show(this, T("Wait for the operation and any rollback to finish.", "Aguarde pelo fim da operação e de eventual reposição."), Title); return; }
        // Installer runs skip this prompt because the installer stores the results itself.
        if (result?.ServiceTokenCreated == true && !launch.FromInstaller &&
            MessageBox.Show(this, T("Close? Make sure you have saved the credentials. The secret cannot be retrieved again.", "Fechar? Confirme que guardou as credenciais. Não será possível obter o segredo novamente."), Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
        { e.Cancel = true; return; }
        if (!e.Cancel) testCancellation?.Cancel();
        // A live session is revoked before the window goes away. `SignOutAsync` closes the window
        // when it finishes.
        if (!e.Cancel && session is not null)
        {
            e.Cancel = true;
            _ = SignOutAsync(closeWhenDone: true);
        }
    }

    /// <summary>
    /// Opens the modal diagnostics window with the current API service (possibly null), the shared
    /// log, the language and any tunnel ID.
    /// </summary>
    private void ShowDiagnostics()
    {
        new DiagnosticsWindow(api, log, pt, result?.TunnelId) { Owner = this }.ShowDialog();
    }

    /// <summary>
    /// Puts the window into a chosen page and state without network access, using fixture settings
    /// and an optional result. `authenticated` makes `HasSession` true through `offlinePreview`.
    /// </summary>
    internal void Preview(
        int page,
        bool portuguese,
        DeploymentSettings fixture,
        ProvisioningStatus? outcome = null,
        bool running = false,
        bool authenticated = true)
    {
        settings = fixture;
        result = outcome;
        connectionReport = null;
        ready = true;
        step = page;
        pt = portuguese;
        busy = running;
        offlinePreview = authenticated;
        // The removal result page dereferences `removal`, so an empty status is supplied when none
        // exists.
        if (Removing && page == 5)
        {
            removal ??= new();
            removed = true;
        }
        // Keeps the language box in step with `pt`. Its change handler sets the same value and
        // renders again.
        language.SelectedIndex = portuguese ? 1 : 0;
        ClearError();
        Render();
    }
}
