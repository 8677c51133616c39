/*
 * Shows a diagnostics window that looks up the policies of an Access application through the API
 * service and displays the app's own log or a chosen tunnel log. All results and errors go to one
 * read-only text box, passed through the log's Sanitize first. A busy flag set during the
 * asynchronous lookup is read by the Closing handler, which keeps the window open until the lookup
 * ends. Every label is chosen in English or Portuguese by T.
 */
using CloudflareProvisioner.Lib.Services;
using System.Diagnostics;
using WinControls = System.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace CloudflareProvisioner.Desktop;

internal sealed class DiagnosticsWindow : Window
{
    /// <summary>
    /// The single output area that every button writes into, replacing its previous text each time.
    /// </summary>
    private readonly System.Windows.Controls.TextBox output = new()
    {
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        Margin = new Thickness(0, 12, 0, 0)
    };

    private readonly bool pt;
    private readonly OperationLog log;
    /// <summary>
    /// True only while a policy lookup is awaiting the API.
    /// </summary>
    private bool busy;

    private string T(string en, string portuguese) => pt ? portuguese : en;

    internal DiagnosticsWindow(
        CloudflareApiService? api,
        OperationLog log,
        bool portuguese,
        string? tunnelId = null)
    {
        this.log = log;
        pt = portuguese;
        Title = T("Advanced diagnostics", "Diagnóstico avançado");
        Width = 850;
        Height = 620;
        MinWidth = 650;
        MinHeight = 400;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ThemeMode = ThemeMode.System;

        var root = new DockPanel { Margin = new Thickness(24) };
        // Resource references rather than fixed colours, so the background follows the
        // "WindowBackground" resource if the theme changes it.
        root.SetResourceReference(WinControls.Panel.BackgroundProperty, "WindowBackground");
        SetResourceReference(WinControls.Control.BackgroundProperty, "WindowBackground");
        var top = new StackPanel();
        DockPanel.SetDock(top, Dock.Top);
        top.Children.Add(new TextBlock
        {
            Text = T("Policy lookup and technical logs", "Consulta de políticas e registos técnicos"),
            FontSize = 23
        });
        top.Children.Add(new TextBlock
        {
            Text = T("Access application ID", "ID da aplicação Access"),
            Margin = new Thickness(0, 14, 0, 6)
        });
        var id = new System.Windows.Controls.TextBox { Padding = new Thickness(8) };
        top.Children.Add(id);
        var buttons = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        // This button gets a no-op action, so AddButton's exception guard does nothing for it. The
        // real lookup is the async handler below, which catches its own exceptions because they
        // surface after the awaited call.
        var lookup = AddButton(buttons,
            T("View policies", "Consultar políticas"),
            () => { });
        // Enabled only when a service exists, which is why the null-forgiving api! below is
        // reached only with a non-null service.
        lookup.IsEnabled = api is not null;
        lookup.Click += async (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(id.Text))
            {
                output.Text = T("Enter an application ID.", "Introduza o ID de uma aplicação.");
                return;
            }

            // The button and the ID box are disabled while awaiting so that no second lookup
            // starts. The finally block restores them whether the call succeeds or throws.
            busy = true;
            lookup.IsEnabled = false;
            id.IsEnabled = false;
            output.Text = T("Loading…", "A carregar…");
            try
            {
                output.Text = log.Sanitize(await api!.GetPoliciesAsync(id.Text.Trim()));
            }
            catch (Exception exception)
            {
                output.Text = T("Policy lookup failed.\n", "A consulta de políticas falhou.\n")
                    + log.Sanitize(exception.ToString());
            }
            finally
            {
                busy = false;
                lookup.IsEnabled = true;
                id.IsEnabled = true;
            }
        };
        AddButton(buttons, T("App log", "Registo da aplicação"), () =>
        {
            // The file name uses today's local date in yyyyMMdd form, so only the current day's
            // log is opened.
            ReadLog(Path.Combine(log.DirectoryPath, $"desktop-{DateTime.Now:yyyyMMdd}.log"));
        });
        var tunnelLogs = new System.Windows.Controls.ComboBox
        {
            MinWidth = 250,
            MaxWidth = 450,
            Margin = new Thickness(0, 4, 8, 4)
        };
        string cloudflareDirectory = Path.Combine(AppContext.BaseDirectory, "Cloudflare");
        if (Directory.Exists(cloudflareDirectory))
        {
            // Finds every cloudflared.log at any depth under the Cloudflare folder next to the
            // executable, sorted by path.
            foreach (string file in Directory
                .EnumerateFiles(cloudflareDirectory, "cloudflared.log", SearchOption.AllDirectories)
                .Order())
            {
                string relative = Path.GetRelativePath(cloudflareDirectory, file);
                var item = new System.Windows.Controls.ComboBoxItem { Content = relative, Tag = file };
                tunnelLogs.Items.Add(item);
                // The trailing separator makes tunnel "abc" match "abc\cloudflared.log" but not
                // "abcd\cloudflared.log". If several entries match, the last one in sorted order
                // stays selected.
                if (tunnelId is not null
                    && relative.StartsWith(tunnelId + Path.DirectorySeparatorChar,
                        StringComparison.OrdinalIgnoreCase))
                {
                    tunnelLogs.SelectedItem = item;
                }
            }
        }
        // Without a matching tunnel, the first log found is selected, if there is one.
        if (tunnelLogs.SelectedIndex < 0 && tunnelLogs.Items.Count > 0)
        {
            tunnelLogs.SelectedIndex = 0;
        }
        tunnelLogs.ToolTip = T(
            "Select a tunnel log (including the legacy service)",
            "Selecione o registo de um túnel (incluindo o serviço antigo)");
        buttons.Children.Add(tunnelLogs);
        AddButton(buttons, T("Tunnel log", "Registo do túnel"), () =>
        {
            var current = tunnelLogs.SelectedItem as WinControls.ComboBoxItem;
            // The Tag holds the full path, while the displayed content is only the relative path.
            if (current?.Tag is string path)
            {
                ReadLog(path);
            }
            else
            {
                output.Text = T(
                    "No tunnel logs exist yet.",
                    "Ainda não existem registos de túneis.");
            }
        });
        AddButton(buttons, T("Open logs folder", "Abrir pasta de registos"), () =>
        {
            // The folder is created first so that opening it through the shell does not fail when
            // no log has been written yet.
            Directory.CreateDirectory(log.DirectoryPath);
            Process.Start(new ProcessStartInfo(log.DirectoryPath) { UseShellExecute = true });
        });
        top.Children.Add(buttons);
        if (log.FileError is not null)
        {
            top.Children.Add(new TextBlock
            {
                Text = T(
                    "Log file could not be written: ",
                    "Não foi possível escrever o registo: ") + log.FileError
            });
        }
        if (api is null)
        {
            top.Children.Add(new TextBlock
            {
                Text = T(
                    "Complete configuration checks to enable policy lookup.",
                    "Conclua a verificação da configuração para consultar políticas.")
            });
        }

        root.Children.Add(top);
        root.Children.Add(output);
        Content = root;

        // While a lookup is running, closing is cancelled and the user is told to wait. This keeps
        // the async handler from writing to a closed window.
        Closing += (_, e) =>
        {
            if (busy)
            {
                e.Cancel = true;
                output.Text = T(
                    "Wait for the lookup to finish.",
                    "Aguarde pelo fim da consulta.");
            }
        };
    }

    /// <summary>
    /// Adds a padded button to the panel and returns it so that callers can wire more handlers.
    /// Exceptions thrown synchronously by the action are shown, sanitized, in the output box
    /// instead of escaping the click handler.
    /// </summary>
    private WinControls.Button AddButton(WinControls.Panel parent, string title, Action action)
    {
        var button = new WinControls.Button
        {
            Content = title,
            Padding = new Thickness(12, 7, 12, 7),
            Margin = new Thickness(0, 4, 8, 4)
        };
        button.Click += (_, _) =>
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                output.Text = log.Sanitize(exception.ToString());
            }
        };
        parent.Children.Add(button);
        return button;
    }

    private void ReadLog(string path)
    {
        if (!File.Exists(path))
        {
            output.Text = T("No log file exists yet.", "Ainda não existe um ficheiro de registo.");
            return;
        }
        // Opens the file with sharing for read, write and delete, so a log still held open by its
        // writer can be read.
        using var stream = new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete);
        // Files over 200,000 bytes show only their last 200,000 bytes. For example, a 500,000-byte
        // file is read from offset 300,000.
        bool tailed = stream.Length > 200_000;
        if (tailed)
        {
            stream.Seek(-200_000, SeekOrigin.End);
        }
        using var reader = new StreamReader(stream);
        if (tailed)
        {
            // Discards the first line after seeking, because the seek usually lands partway
            // through a line.
            reader.ReadLine();
        }
        output.Text = (tailed ? T("Showing the end of the log.\n", "A mostrar o final do registo.\n") : "")
            + log.Sanitize(reader.ReadToEnd());
    }
}
