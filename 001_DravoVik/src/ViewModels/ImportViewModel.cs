using System.Collections.ObjectModel;
using Avalonia.Threading;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// The documents dropped for reading, and how their reading goes. It outlives
/// the view, so the sweep goes on from one page to the next.
public sealed partial class ImportViewModel : ViewModelBase
{
    readonly IApi api;

    public ImportViewModel(IApi api)
    {
        this.api = api;
        // Each tick awaits a whole sweep, which may still end the session and stop the timer.
        minuteur.Tick += async (_, _) => await Tic();
    }

    public ObservableCollection<Envoi> Envois { get; } = [];
    readonly DispatcherTimer minuteur = new() { Interval = TimeSpan.FromSeconds(2) };

    /// The session ended during a sweep.
    public event Action<string>? SessionPerdue;

    public bool Actif => minuteur.IsEnabled;

    /// False when the session was lost, which stops the sweep.
    public async Task<bool> Tic()
    {
        // Only a lost session stops the sweep here; other failures are left to Garder.
        try { await Rafraichir(); return true; }
        catch (ApiSessionException e)
        {
            Arreter();
            SessionPerdue?.Invoke(e.Message);
            return false;
        }
    }

    /// Stops the sweep. The roll is kept, so that coming back does not start
    /// from nothing.
    public void Arreter() => minuteur.Stop();

    /// Coming back to this page: one sweep at once, then the timer again while
    /// something is still being read.
    public async Task Reprendre()
    {
        // The first sweep runs before the timer starts, so a roll already finished, or a session
        // lost, never starts it again.
        if (await Tic() && Envois.Any(e => e.EstEnCours)) minuteur.Start();
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(TxtSens))]
    private Sens sens;

    public bool Vide => Envois.Count == 0;

    public string TxtSens => Sens == Sens.Depense ? T.Mois_ImporterDepense : T.Mois_ImporterRecette;

    static readonly string[] Extensions = [".pdf", ".jpg", ".jpeg", ".png"];

    /// Every file of a known kind is sent, then the sweep takes over for what
    /// comes of it.
    public Task Deposer(IEnumerable<string> chemins) => Garder(async () =>
    {
        // Extensions are compared in lower case, so ".PDF" is sent; other files are dropped
        // without a word. Each file waits for the one before, and the newest goes on top.
        try
        {
            foreach (var f in chemins.Where(c => Extensions.Contains(Path.GetExtension(c).ToLowerInvariant())))
                Envois.Insert(0, new Envoi(await api.Deposer(f, Sens)));
        }
        finally
        {
            // Vide is computed from the collection, so it is raised by hand after inserting, and the
            // files sent before a failed one are followed all the same.
            OnPropertyChanged(nameof(Vide));
            if (Envois.Any(e => e.EstEnCours)) minuteur.Start();
        }
    });

    /// The status of what was sent, in one go; the timer stops once nothing is
    /// being read any more.
    [RelayCommand]
    public Task Rafraichir() => Garder(async () =>
    {
        foreach (var d in await api.Documents())
        {
            // Documents the server lists but this roll never sent are left out; only known lines
            // change state.
            var e = Envois.FirstOrDefault(e => e.Id == d.Id);
            if (e != null) e.Etat = d.Etat;
        }
        // Stopping here, not only on a lost session, is what ends the polling once every line is
        // done.
        if (!Envois.Any(e => e.EstEnCours)) minuteur.Stop();
    });
}
