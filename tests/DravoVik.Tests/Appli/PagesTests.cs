/*
 * Headless Avalonia tests that drive each page of the demo through the view models reached from
 * ConnexionViewModel. Some tests also use a real FenetrePrincipale, so they can check the bound
 * text and named controls. Each test owns an AppliTests instance. Its folder holds the
 * window-position file and the image files written by Fichier. Dispose resets the scripted dialog
 * answers in Fenetres before disposing that instance. Conflit wraps the demo API so that one
 * chosen call fails with a version conflict, which lets the last theory check that a page keeps
 * the user's input.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.ViewModels;
using DravoVik.Views;
using Xunit;
using static DravoVik.Tests.Appli.AppliTests;

// Les préférences et les places des fenêtres sont des fichiers partagés : un test à la fois.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoVik.Tests.Appli;

/// <summary>Chaque page de la démo fait ses travaux, comme <see cref="ConnexionViewModel"/> les joint.</summary>
public sealed class PagesTests : IDisposable
{
    /// <summary>
    /// Owns the per-test folder and is disposed with the test.
    /// </summary>
    readonly AppliTests appli = new();

    /// <summary>
    /// Window sizes and parts are stored in a file inside this test's folder, so only windows
    /// opened later in the same test can read what was saved.
    /// </summary>
    public PagesTests() => PositionsFenetres.Fichier = Path.Combine(appli.dossier, "fenetres.json");

    public void Dispose()
    {
        // The answers are static, so a test that scripts a dialog would otherwise leak its answer
        // into the next test.
        Fenetres.ReponseDemander = null;
        Fenetres.ReponseConfirmer = null;
        appli.Dispose();
    }

    // Le programme dans sa fenêtre, suivie comme App la suit, entré en démo sauf s'il reste à la connexion.
    static (ConnexionViewModel, FenetrePrincipale) Fenetre(bool entrer = true)
    {
        // Tracked under "Principale" before Show, the same key the menu and window-size test
        // reuses to read the saved size back.
        var vm = Connexion();
        var f = new FenetrePrincipale { DataContext = vm };
        PositionsFenetres.Suivre(f, "Principale");
        f.Show();
        if (entrer) vm.EntrerDemoCommand.Execute(null);
        // Runs the queued dispatcher jobs so the page loading started by entering the demo has
        // finished before the caller inspects anything.
        Dispatcher.UIThread.RunJobs();
        return (vm, f);
    }

    static IEnumerable<string> Textes(Window w)
    {
        // Jobs are flushed and layout forced so templates are applied and bound TextBlocks exist;
        // a null Text is read as an empty string.
        Dispatcher.UIThread.RunJobs();
        w.UpdateLayout();
        return w.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "");
    }

    string Fichier(string nom)
    {
        var chemin = Path.Combine(appli.dossier, nom);
        // Every file gets the same demo image bytes whatever its name, so only the name and
        // extension decide how import treats it.
        File.WriteAllBytes(chemin, Convert.FromBase64String(Demo.PngBase64));
        return chemin;
    }

    [AvaloniaFact]
    public async Task LeMoisMeneAuxDocumentsParEtatAuPrevisionnelEtALImport()
    {
        var vm = EnDemo();
        var titre = vm.Accueil.TitreMois;
        Assert.NotEmpty(vm.Accueil.Derniers);
        // The month after the current one has no movements; going back restores the original
        // title, which the pills below rely on.
        vm.Accueil.MoisSuivantCommand.Execute(null);
        Assert.NotEqual(titre, vm.Accueil.TitreMois);
        Assert.True(vm.Accueil.AucunMouvement);
        vm.Accueil.MoisPrecedentCommand.Execute(null);
        Assert.Equal(titre, vm.Accueil.TitreMois);

        vm.Accueil.ImporterRecetteCommand.Execute(null);
        Assert.Equal((PageApp.Import, Sens.Recette), (vm.Page, vm.Importer.Sens));
        // After the deposit the home page is reloaded, so its to-reconcile count includes the new
        // receipt: 1.
        await vm.Importer.Deposer([Fichier("recu.png")]);
        await vm.Accueil.Charger();
        Assert.Equal(1, vm.Accueil.ARapprocher);

        // Une pastille de l'accueil ouvre les documents de son état ; « à rapprocher » : les lus sans mouvement.
        foreach (var (etat, n) in new[] { ("a_verifier", vm.Accueil.AVerifier), ("erreur", 0), ("a_rapprocher", 1) })
        {
            vm.AllerMoisCommand.Execute(null);
            vm.Accueil.VoirDocumentsCommand.Execute(etat);
            // Each pair gives a state key and its expected row count: the to-check count shown on
            // home, 0 errors, and 1 row to reconcile, the receipt just imported. Every round
            // starts from the month page, and the matching pill must be the only active one.
            Assert.Equal((PageApp.Documents, etat, n), (vm.Page, vm.Documents.Filtre, vm.Documents.Lignes.Count));
            Assert.Equal(etat, vm.Documents.Pastilles.Single(p => p.EstActive).Cle);
        }
        // The last round left the a_rapprocher filter, whose single row is the uploaded file.
        Assert.Equal("recu.png", vm.Documents.Lignes.Single().Dto.NomFichier);

        vm.Accueil.ImporterDepenseCommand.Execute(null);
        Assert.Equal(Sens.Depense, vm.Importer.Sens);
        vm.Accueil.VoirPrevisionnelCommand.Execute(null);
        Assert.Equal(PageApp.Previsionnel, vm.Page);
    }

    // Le choix du compte se voit dès l'entrée : le sélecteur et le ViewModel disent le même.
    [AvaloniaFact]
    public async Task LesMouvementsSeFiltrentParCompteEtMenentAuDocumentEtALEcheance()
    {
        // A second account is created before opening movements, so the account selector has an
        // extra, empty entry.
        var (vm, f) = Fenetre();
        vm.Comptes.NouveauNom = "Livret";
        vm.Comptes.CreerCommand.Execute(null);
        vm.AllerMouvementsCommand.Execute(null);
        Textes(f);
        // The selector starts on the all-accounts choice. Index 2 yields no lines and index 1
        // yields as many as the unfiltered list, so the test depends on that item order.
        var choix = f.GetVisualDescendants().OfType<ComboBox>().Single(c => c.Name == "FiltreCompte");
        Assert.Equal(T.Mouvements_TousComptes, Assert.IsType<ChoixCompte>(choix.SelectedItem).Nom);
        var tous = vm.Mouvements.Lignes.Count;
        choix.SelectedIndex = 2;
        Assert.Empty(vm.Mouvements.Lignes);
        choix.SelectedIndex = 1;
        Assert.Equal(tous, vm.Mouvements.Lignes.Count);

        // The previous month is empty; coming back restores the lines picked below.
        vm.Mouvements.MoisPrecedentCommand.Execute(null);
        Assert.True(vm.Mouvements.Vide);
        vm.Mouvements.MoisSuivantCommand.Execute(null);

        // A reconciled line has a DocumentId; its document text contains the file name the API
        // returns, and opening it adds exactly one fiche with that id.
        var pointe = vm.Mouvements.Lignes.First(l => l.Rapproche);
        vm.Mouvements.Selection = pointe;
        Assert.Contains((await vm.Api.Document(pointe.M.DocumentId!.Value)).Document.NomFichier, vm.Mouvements.TxtDocument);
        vm.Mouvements.OuvrirDocumentCommand.Execute(null);
        Assert.Equal(pointe.M.DocumentId, vm.Fiches.Single().Id);

        // A negative, unreconciled line has no document, so opening one is disabled.
        var libre = vm.Mouvements.Lignes.First(l => !l.Rapproche && l.EstNegatif);
        vm.Mouvements.Selection = libre;
        Assert.False(vm.Mouvements.OuvrirDocumentCommand.CanExecute(null));
        vm.Mouvements.EnFaireEcheanceCommand.Execute(null);
        var e = vm.Previsionnel.Echeances;
        // Turning the line into an échéance opens tab 1 of Previsionnel in edit mode. The amount's
        // sign is flipped for the text (a debit of -x is written as x), SensIndex is 0 and the
        // start date is one month after the movement.
        Assert.Equal((PageApp.Previsionnel, 1, true), (vm.Page, vm.Previsionnel.Onglet, e.EnEdition));
        Assert.Equal((libre.Libelle, Frequences.Ecrire(-libre.M.Montant), 0), (e.Libelle, e.MontantTxt, e.SensIndex));
        Assert.Equal(libre.M.Date.AddMonths(1), DateOnly.FromDateTime(e.Debut!.Value));
    }

    [AvaloniaFact]
    public async Task LesDocumentsSeFiltrentMontrentLImageEtOuvrentFichierEtFiche()
    {
        var vm = EnDemo();
        vm.AllerDocumentsCommand.Execute(null);
        var d = vm.Documents;
        // The a_verifier filter keeps only rows to check; a null filter shows them all again.
        d.FiltrerCommand.Execute("a_verifier");
        Assert.NotEmpty(d.Lignes);
        Assert.All(d.Lignes, l => Assert.True(l.EstAVerifier));
        d.FiltrerCommand.Execute(null);
        d.Selection = d.Lignes.First(l => l.Dto.NomFichier.EndsWith(".jpg"));
        // The preview loads asynchronously after the selection changes, so the test polls until it
        // is set.
        await Attendre(() => d.Apercu is not null);

        // Le fichier est enregistré dans le dossier, puis ouvert.
        string? ouvert = null;
        // A second view model gets the test folder and a callback that captures the opened path
        // (the other callback does nothing), so the saved file's bytes can be compared with what
        // the API returns.
        var copie = new DocumentsViewModel(vm.Api, _ => { }, appli.dossier, c => ouvert = c);
        await copie.Charger();
        copie.Selection = copie.Lignes[0];
        await copie.OuvrirFichierCommand.ExecuteAsync(null);
        Assert.Equal(await vm.Api.Fichier(copie.Selection.Id), File.ReadAllBytes(ouvert!));

        // The selection is still the .jpg row, so the single fiche opened must carry its id.
        d.OuvrirFicheCommand.Execute(null);
        Assert.Equal(d.Selection.Id, vm.Fiches.Single().Id);
    }

    [AvaloniaFact]
    public async Task LaFicheSeCorrigeSeRapprocheEtDemandeAvantDeFermer()
    {
        var (vm, _) = Fenetre();
        // The demo ticket starts reconciled. Undoing clears that, and reconciling with its only
        // candidate restores it and sets the current movement.
        vm.OuvrirFiche(Demo.IdTicket);
        var fiche = vm.Fiches.Single();
        var w = Fenetres.De(fiche)!;
        await fiche.DefaireCommand.ExecuteAsync(null);
        Assert.False(fiche.Rapproche);
        await fiche.RapprocherCommand.ExecuteAsync(fiche.Candidats.Single());
        Assert.True(fiche.Rapproche);
        Assert.NotNull(fiche.MouvementActuel);

        // Le montant d'une ligne et le total des lignes suivent la saisie, à l'écran aussi.
        var ligne = fiche.Lignes[0];
        // The line amount is recomputed from the typed price; the expected 6 follows from the demo
        // line's other values. The window shows both the line amount and the lines total.
        ligne.PrixTxt = "1,00";
        Assert.Equal(Langues.Montant(6m), ligne.MontantTxt);
        Assert.Contains(ligne.MontantTxt, Textes(w));
        Assert.Contains(fiche.TotalLignesTxt, Textes(w));

        fiche.AjouterLigneCommand.Execute(null);
        fiche.Selection!.Designation = "Sac";
        // An unreadable price blocks the save with Fiche_MontantInvalide. Removing the selected
        // new line clears that, so the next save can go through.
        fiche.Selection.PrixTxt = "abc";
        await fiche.EnregistrerCommand.ExecuteAsync(null);
        Assert.Equal(T.Fiche_MontantInvalide, fiche.Erreur);
        fiche.SupprimerLigneCommand.Execute(null);
        var jour = fiche.Date!.Value.AddDays(1);
        (fiche.Tiers, fiche.Date, fiche.TotalTxt) = ("Marché", jour, "31,00");
        // The third party, a date moved one day later and a total of "31,00" are saved. The API
        // then returns them, with the total parsed as 31.
        await fiche.EnregistrerCommand.ExecuteAsync(null);
        Assert.Equal((null, T.Fiche_Enregistre, false), (fiche.Erreur, fiche.Info, fiche.Modifie));
        var d = (await vm.Api.Document(fiche.Id)).Document;
        Assert.Equal(("Marché", DateOnly.FromDateTime(jour), 31m), (d.Tiers, d.Date, d.Total));

        // Clearing the date and reloading brings back the saved date and clears Modifie.
        fiche.Date = null;
        await fiche.RechargerCommand.ExecuteAsync(null);
        Assert.Equal((jour, false), (fiche.Date, fiche.Modifie));

        fiche.Tiers = "Autre";
        // A null answer to the close prompt keeps the fiche open. False closes it and hides its
        // window, and the server still holds "Marché", so the edit to "Autre" was not saved.
        Fenetres.ReponseDemander = () => null;
        await fiche.FermerCommand.ExecuteAsync(null);
        Assert.Single(vm.Fiches);
        Fenetres.ReponseDemander = () => false;
        await fiche.FermerCommand.ExecuteAsync(null);
        Assert.Empty(vm.Fiches);
        Assert.False(w.IsVisible);
        Assert.Equal("Marché", (await vm.Api.Document(fiche.Id)).Document.Tiers);
    }

    // Le choix de fichiers et le dépôt par glisser finissent tous deux dans Deposer.
    [AvaloniaFact]
    public async Task LImportEnvoieLesFichiersConnusEtSuitLeurLecture()
    {
        var vm = EnDemo();
        vm.Accueil.ImporterDepenseCommand.Execute(null);
        Assert.True(vm.Importer.Vide);
        // The text file is not sent, and the upper-case ".PDF" extension is accepted. The two
        // envois are listed with b.PDF first, both already read, and the import is no longer
        // active.
        await vm.Importer.Deposer([Fichier("a.png"), Fichier("b.PDF"), Fichier("notes.txt")]);
        Assert.Equal(["b.PDF", "a.png"], vm.Importer.Envois.Select(e => e.NomFichier));
        Assert.All(vm.Importer.Envois, e => Assert.Equal(T.Import_Etat_lu, e.TxtEtat));
        Assert.False(vm.Importer.Actif);

        // Forcing the first envoi back to a_lire and refreshing takes its state from the server
        // again, which reports it read.
        vm.Importer.Envois[0].Etat = "a_lire";
        await vm.Importer.RafraichirCommand.ExecuteAsync(null);
        Assert.True(vm.Importer.Envois[0].EstLu);
        vm.AllerDocumentsCommand.Execute(null);
        // Import was opened from ImporterDepense, so both files are listed as expense documents.
        Assert.Equal(2, vm.Documents.Lignes.Count(l => l.Sens == T.Sens_Depense && l.Dto.NomFichier is "a.png" or "b.PDF"));
    }

    [AvaloniaFact]
    public async Task LesComptesSeCreentSeRenommentEtPrennentUnSolde()
    {
        var vm = EnDemo();
        vm.AllerComptesCommand.Execute(null);
        var c = vm.Comptes;
        var n = c.Comptes.Count;
        // A name of only spaces creates nothing; a real name creates the account and selects it.
        c.NouveauNom = "  ";
        await c.CreerCommand.ExecuteAsync(null);
        Assert.Equal(n, c.Comptes.Count);
        c.NouveauNom = "Livret";
        await c.CreerCommand.ExecuteAsync(null);
        Assert.Equal("Livret", c.Selection!.Nom);
        c.NomEdition = "Livret A";
        await c.RenommerCommand.ExecuteAsync(null);
        Assert.Contains((await vm.Api.Comptes()), x => x.Nom == "Livret A");

        c.SaisirSoldeCommand.Execute(null);
        // The grouped French text "1 500,50" is stored as 1500.50. A date in the future is refused
        // with Comptes_SoldeDateInvalide, and today's date is accepted and shows up in the
        // forecast accounts.
        c.SoldeTxt = "1 500,50";
        c.SoldeLe = DateTime.Today.AddDays(1);
        await c.EnregistrerSoldeCommand.ExecuteAsync(null);
        Assert.Equal(T.Comptes_SoldeDateInvalide, c.Erreur);
        c.SoldeLe = DateTime.Today;
        await c.EnregistrerSoldeCommand.ExecuteAsync(null);
        Assert.Equal((null, T.Comptes_SoldeEnregistre), (c.Erreur, c.Info));
        Assert.Contains((await vm.Api.Previsionnel([])).Comptes, x => x.Nom == "Livret A" && x.Solde == 1500.50m);
    }

    [AvaloniaFact]
    public void LaRechercheTrouveParTexteEtParMontantEtOuvreChaqueGenre()
    {
        var vm = EnDemo();
        vm.AllerRechercheCommand.Execute(null);
        var r = vm.Recherche;
        // Searching by amount finds one movement and one document, in that order of kinds.
        r.Texte = "14,90";
        Assert.Equal([T.Menu_Mouvements, T.Menu_Documents], r.Trouves.Select(t => t.Genre));
        // This text matches exactly one account. OuvrirLigne with null still opens that result, on
        // the accounts page with the account selected.
        r.Texte = "COURANT";
        var compte = Assert.IsType<CompteDto>(r.Trouves.Single().Source);

        r.OuvrirLigne(null);
        Assert.Equal((PageApp.Comptes, compte.Id), (vm.Page, vm.Comptes.Selection?.Id));
        r.Texte = "soleil";
        // A document result opens its fiche; a movement result switches to the movements page with
        // that movement selected.
        r.Selection = r.Trouves.First(t => t.Source is DocumentDto);
        r.OuvrirCommand.Execute(null);
        Assert.Equal(((DocumentDto)r.Selection.Source).Id, vm.Fiches.Single().Id);
        var m = (MouvementDto)r.Trouves.Last(t => t.Source is MouvementDto).Source;
        r.OuvrirLigne(r.Trouves.Last(t => t.Source is MouvementDto));
        Assert.Equal((PageApp.Mouvements, m.Id), (vm.Page, vm.Mouvements.Selection?.M.Id));
    }

    [AvaloniaFact]
    public async Task LePrevisionnelSimuleDetailleEtFixeLesDepenses()
    {
        var vm = EnDemo();
        vm.AllerPrevisionnelCommand.Execute(null);
        var p = vm.Previsionnel;
        // The forecast spans 12 months and has no hypothesis row until a scenario is checked.
        Assert.Equal(12, p.TitresMois.Count);
        Assert.DoesNotContain(p.Lignes, l => l.Sorte == SortePrevue.Hypotheses);
        p.ChoixScenarios[0].Coche = true;
        // Checking a scenario starts a simulation that finishes asynchronously. It then adds the
        // hypotheses row and a row for the closing balance without simulation.
        await Attendre(() => p.Simule);
        var hypotheses = p.Lignes.Single(l => l.Sorte == SortePrevue.Hypotheses);
        Assert.Contains(p.Lignes, l => l.Sorte == SortePrevue.SoldeFinSansSimulation);

        // Choosing a row opens the pane, with a total equal to the sum of that row's monthly
        // amounts; FermerCommand closes it again.
        p.Choisir(hypotheses, null);
        Assert.True(p.VoletOuvert);
        Assert.Equal(Langues.F(T.Prev_Total, Langues.Montant(hypotheses.Montants.Sum())), p.TotalDetail);
        p.FermerCommand.Execute(null);
        Assert.False(p.VoletOuvert);

        p.ModifierDepensesCommand.Execute(null);
        // Fixing the expenses at 900 shows that amount. Estimating them afterwards renames the
        // current-expenses row to its estimated label.
        p.MontantDepenses = "900";
        await p.EnregistrerDepensesCommand.ExecuteAsync(null);
        Assert.Equal(Langues.F(T.Prev_DepensesFixees, Langues.Montant(900m)), p.TxtDepenses);
        await p.EstimerDepensesCommand.ExecuteAsync(null);
        Assert.Equal(T.Prev_LigneDepensesEstimees, p.Lignes.Single(l => l.Sorte == SortePrevue.DepensesCourantes).Nom);
    }

    [AvaloniaFact]
    public async Task LesEcheancesSeCreentSeModifientSeSupprimentEtSeSuggerent()
    {
        var (vm, f) = Fenetre();
        vm.AllerPrevisionnelCommand.Execute(null);
        // Tab "1" holds the échéances.
        vm.Previsionnel.ChoisirOngletCommand.Execute("1");
        var e = vm.Previsionnel.Echeances;
        var n = e.Lignes.Count;

        e.NouvelleCommand.Execute(null);
        (e.Libelle, e.MontantTxt, e.FrequenceIndex, e.Debut) = ("Vélo", "450", 0, DateTime.Today.AddDays(20));
        // Vélo uses frequency index 0, has no day and starts in 20 days, so its day text stays
        // empty.
        await e.EnregistrerCommand.ExecuteAsync(null);
        e.NouvelleCommand.Execute(null);
        (e.Libelle, e.MontantTxt, e.SensIndex, e.JourTxt) = ("Prime", "300", 1, "5");
        // Prime is an income (SensIndex 1) on day 5 and keeps the form's default frequency, shown
        // as Frequences.Texte(1).
        await e.EnregistrerCommand.ExecuteAsync(null);
        Assert.Equal(n + 2, e.Lignes.Count);
        Assert.Equal(("", Frequences.Texte(1), "5"), (e.Lignes.Single(l => l.Libelle == "Vélo").Jour, e.Lignes.Single(l => l.Libelle == "Prime").Frequence, e.Lignes.Single(l => l.Libelle == "Prime").Jour));

        e.Selection = e.Lignes.Single(l => l.Libelle == "Vélo");
        // Vélo is an expense, so its saved amount is negative: typing 500 stores -500.
        e.MontantTxt = "500";
        await e.EnregistrerCommand.ExecuteAsync(null);
        Assert.Equal(-500m, e.Lignes.Single(l => l.Libelle == "Vélo").E.Montant);
        // Une nouvelle, ouverte depuis une enregistrée, n'a rien à supprimer.
        e.NouvelleCommand.Execute(null);
        Textes(f);
        // A new échéance, even one opened while a saved one was selected, hides the delete button.
        Assert.False(f.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "SupprimerEcheance").IsVisible);

        // The "recette" filter keeps only positive amounts; null removes the filter.
        await e.FiltrerCommand.ExecuteAsync("recette");
        Assert.NotEmpty(e.Lignes);
        Assert.All(e.Lignes, l => Assert.True(l.E.Montant > 0));
        await e.FiltrerCommand.ExecuteAsync(null);

        e.Selection = e.Lignes.Single(l => l.Libelle == "Vélo");
        // Refusing the confirmation deletes nothing. Accepting it removes Vélo and closes the
        // pane.
        Fenetres.ReponseConfirmer = false;
        await e.SupprimerCommand.ExecuteAsync(null);
        Assert.Equal(n + 2, e.Lignes.Count);
        Fenetres.ReponseConfirmer = true;
        await e.SupprimerCommand.ExecuteAsync(null);
        Assert.Equal((n + 1, false), (e.Lignes.Count, e.VoletOuvert));

        var s = e.Suggestions.Single();
        // The demo offers exactly one suggestion. Adding it turns it into an échéance and leaves
        // none to suggest.
        await e.AjouterSuggestionCommand.ExecuteAsync(s);
        Assert.Contains(e.Lignes, l => l.Libelle == s.Libelle);
        Assert.False(e.AvecSuggestions);
        // Deleting the added échéance brings the suggestion back. Ignoring it keeps it away even
        // after a reload.
        await e.SupprimerCommand.ExecuteAsync(null);
        await e.IgnorerSuggestionCommand.ExecuteAsync(e.Suggestions.Single());
        await e.ChargerCommand.ExecuteAsync(null);
        Assert.Empty(e.Suggestions);
    }

    [AvaloniaFact]
    public async Task LesScenariosEtLeursHypothesesSeCreentSeModifientSeSuppriment()
    {
        var vm = EnDemo();
        vm.AllerPrevisionnelCommand.Execute(null);
        // Tab "2" holds the scenarios; the new scenario is renamed, and its pill becomes the
        // active one.
        vm.Previsionnel.ChoisirOngletCommand.Execute("2");
        var s = vm.Previsionnel.Scenarios;
        await s.NouveauScenarioCommand.ExecuteAsync(null);
        s.NomScenario = "Voiture";
        await s.RenommerCommand.ExecuteAsync(null);
        Assert.Equal("Voiture", s.Pastilles.Single(p => p.EstActive).Libelle);

        s.NouvelleHypotheseCommand.Execute(null);
        (s.Libelle, s.MontantTxt, s.FrequenceIndex, s.Fin) = ("Crédit", "250", 1, DateTime.Today.AddYears(1));
        // The second save updates the same hypothesis, which stays single. The expense is stored
        // as -260, and frequency index 1 gives FrequenceMois 1.
        await s.EnregistrerHypotheseCommand.ExecuteAsync(null);
        s.MontantTxt = "260";
        await s.EnregistrerHypotheseCommand.ExecuteAsync(null);
        Assert.Equal((-260m, 1), (s.Hypotheses.Single().H.Montant, s.Hypotheses.Single().H.FrequenceMois));
        await s.SupprimerHypotheseCommand.ExecuteAsync(null);
        Assert.Empty(s.Hypotheses);

        // Tab 0 lists the scenario among its choices; back on tab 2 it is selected and then
        // deleted once confirmed.
        vm.Previsionnel.ChoisirOngletCommand.Execute("0");
        Assert.Contains(vm.Previsionnel.ChoixScenarios, c => c.Nom == "Voiture");
        vm.Previsionnel.ChoisirOngletCommand.Execute("2");
        s.ChoisirCommand.Execute(s.Pastilles.Single(p => p.Libelle == "Voiture").Cle);
        Fenetres.ReponseConfirmer = true;
        await s.SupprimerScenarioCommand.ExecuteAsync(null);
        Assert.DoesNotContain(s.Pastilles, p => p.Libelle == "Voiture");
    }

    // Le pli du menu revient au démarrage suivant ; la fenêtre reprend sa taille.
    [AvaloniaFact]
    public void LeMenuPlieEtLaPlaceDeLaFenetreSontRetenus()
    {
        var (vm, f) = Fenetre();
        // Ctrl+Shift+S folds the menu, and a freshly built Connexion reads it folded, so the
        // setting was saved. Ctrl+K then opens search.
        f.KeyPress(Key.S, RawInputModifiers.Control | RawInputModifiers.Shift, PhysicalKey.S, "S");
        Assert.True(vm.MenuReplie);
        Assert.True(Connexion().MenuReplie);
        f.KeyPress(Key.K, RawInputModifiers.Control, PhysicalKey.K, "k");
        Assert.Equal(PageApp.Recherche, vm.Page);

        var w = new Window { Width = 700, Height = 500 };
        PositionsFenetres.Suivre(w, "Principale");
        w.Show();
        (w.Width, w.Height) = (900, 650);
        // The size set on a window tracked under the same key is saved when it closes. A new
        // window tracked under that key receives 900 by 650 before it is shown.
        Dispatcher.UIThread.RunJobs();
        w.Close();
        var w2 = new Window();
        PositionsFenetres.Suivre(w2, "Principale");
        Assert.Equal((900d, 650d), (w2.Width, w2.Height));
    }

    // La part d'une page, réglée volet fermé, revient au démarrage suivant une fois l'application ouverte,
    // même après une fermeture à l'écran de connexion.
    [AvaloniaFact]
    public void LesPartsDeLaFenetreSontRetenues()
    {
        // Opens the movements page and returns its pane once the layout exists.
        static VoletDetail Mouvements(ConnexionViewModel vm, Window f)
        {
            vm.AllerMouvementsCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            f.UpdateLayout();
            return f.GetVisualDescendants().OfType<VoletDetail>().Single(v => v.Name == "VoletMouvements");
        }
        var (vm, f) = Fenetre();
        // The pane's third column is set to 250 while the pane is closed, then the window closes.
        Mouvements(vm, f).ColumnDefinitions[2].Width = new(250);
        f.UpdateLayout();
        f.Close();
        // A window closed at the login screen, without entering, must not overwrite the saved
        // part. The third window still restores 250.
        Fenetre(entrer: false).Item2.Close();
        (vm, f) = Fenetre();
        var volet = Mouvements(vm, f);
        Assert.False(volet.EstOuvert);
        Assert.Equal(250, volet.ColumnDefinitions[2].ActualWidth);
    }

    // Les saisies refusées laissent un message, sans rien envoyer.
    [AvaloniaTheory]
    [InlineData("fiche-total", "Fiche_MontantInvalide")]
    [InlineData("fiche-designation", "Fiche_DesignationVide")]
    [InlineData("solde", "Comptes_SoldeInvalide")]
    [InlineData("solde-1999", "Comptes_SoldeDateInvalide")]
    [InlineData("echeance-libelle", "Ech_LibelleVide")]
    [InlineData("echeance-montant", "Ech_MontantInvalide")]
    [InlineData("echeance-jour", "Ech_JourInvalide")]
    [InlineData("echeance-fin", "Ech_FinAvantDebut")]
    [InlineData("hypothese-montant", "Ech_MontantInvalide")]
    [InlineData("depenses", "Prev_MontantInvalide")]
    public async Task UneSaisieFausseEstRefusee(string cas, string message)
    {
        var vm = EnDemo();
        var api = vm.Api;
        ViewModelBase page;
        // The text before the first '-' picks the page; "depenses" falls through to default.
        switch (cas.Split('-')[0])
        {
            case "fiche":
                var fiche = new DocumentFicheViewModel(api, Demo.IdTicket, () => { });
                await fiche.Charger();
                // "12,3,4" is not a number; otherwise the first line's designation is made blank.
                if (cas == "fiche-total") fiche.TotalTxt = "12,3,4"; else fiche.Lignes[0].Designation = " ";
                await fiche.EnregistrerCommand.ExecuteAsync(null);
                page = fiche;
                break;
            case "solde":
                var c = vm.Comptes;
                c.Selection = c.Comptes[0];
                c.SaisirSoldeCommand.Execute(null);
                (c.SoldeTxt, c.SoldeLe) = cas == "solde" ? ("douze", DateTime.Today) : ("12", new DateTime(1999, 12, 31));
                // "solde" pairs an unreadable amount with today's date; "solde-1999" pairs a valid
                // amount with a 1999 date.
                await c.EnregistrerSoldeCommand.ExecuteAsync(null);
                page = c;
                break;
            case "echeance":
                var e = vm.Previsionnel.Echeances;
                e.NouvelleCommand.Execute(null);
                (e.Libelle, e.MontantTxt, e.Fin) = ("Eau", "40", DateTime.Today.AddDays(60));
                // A valid form is filled, then one field is spoiled per case: empty label, zero
                // amount, day 32, or an end date before today.
                if (cas == "echeance-libelle") e.Libelle = "";
                if (cas == "echeance-montant") e.MontantTxt = "0";
                if (cas == "echeance-jour") e.JourTxt = "32";
                if (cas == "echeance-fin") e.Fin = DateTime.Today.AddDays(-1);
                await e.EnregistrerCommand.ExecuteAsync(null);
                page = e;
                break;
            case "hypothese":
                var s = vm.Previsionnel.Scenarios;
                await s.ChargerCommand.ExecuteAsync(null);
                s.NouvelleHypotheseCommand.Execute(null);
                (s.Libelle, s.MontantTxt) = ("Travaux", "-5");
                // A negative hypothesis amount is refused.
                await s.EnregistrerHypotheseCommand.ExecuteAsync(null);
                page = s;
                break;
            default:
                var p = vm.Previsionnel;
                await p.ChargerCommand.ExecuteAsync(null);
                p.ModifierDepensesCommand.Execute(null);
                // Negative expenses are refused.
                p.MontantDepenses = "-1";
                await p.EnregistrerDepensesCommand.ExecuteAsync(null);
                page = p;
                break;
        }
        // The message is looked up by resource name through T.ResourceManager. The state read back
        // from the API must still be the demo's starting values: version 1 for the document, the
        // first account and the first scenario, 5 échéances, and 1200 of monthly expenses.
        Assert.Equal(T.ResourceManager.GetString(message), page.Erreur);
        // Rien n'est parti : le document, le compte, les échéances, le scénario et les dépenses sont ceux du départ.
        Assert.Equal((1, 1, 5, 1, 1200m), ((await api.Document(Demo.IdTicket)).Document.Version, (await api.Comptes())[0].Version,
            (await api.Echeances()).Count, (await api.Scenarios())[0].Version, (await api.Previsionnel([])).DepensesCourantesMensuelles));
    }

    /// <summary>Le serveur de la démo, qui répond « modifié ailleurs » à un appel choisi.</summary>
    public class Conflit : DispatchProxy
    {
        public IApi Api = null!;
        public string Refus = "";
        /// <summary>
        /// Every call goes to the wrapped demo except the one whose name equals Refus. That one
        /// gets a faulted Task built by Echec, with R taken from the method's Task&lt;R&gt; return
        /// type, so a refused method must return a generic Task.
        /// </summary>
        protected override object? Invoke(MethodInfo? m, object?[]? a) => m!.Name == Refus
            ? typeof(Conflit).GetMethod(nameof(Echec))!.MakeGenericMethod(m.ReturnType.GetGenericArguments()).Invoke(null, null)
            : m.Invoke(Api, a);

        public static Task<R> Echec<R>() =>
            Task.FromException<R>(new ApiConflitException("modifié ailleurs") { Code = "version_perimee" });

        public static IApi Sur(string refus)
        {
            // The proxy is cast through object to reach its fields; each proxy wraps its own new
            // French demo.
            var api = Create<IApi, Conflit>();
            ((Conflit)(object)api).Api = new Demo("fr");
            ((Conflit)(object)api).Refus = refus;
            return api;
        }
    }

    // Modifié ailleurs : la page relit ce que le serveur tient, garde la saisie et le dit (les comptes et
    // les échéances : ServeurTests.LeSecondEnregistrementRecoitLeConflitEtRelit).
    [AvaloniaTheory]
    [InlineData("Corriger")]
    [InlineData("ModifierScenario")]
    public async Task UnConflitDeVersionGardeLaSaisieEtLeDit(string appel)
    {
        // "Corriger" fails the fiche save and "ModifierScenario" fails the scenario rename. Each
        // case returns the page, the expected error and a check that the input was kept.
        var api = Conflit.Sur(appel);
        (ViewModelBase page, string attendu, Func<bool> gardee) = appel == "Corriger" ? await Fiche() : await Scenario();
        Assert.Equal(attendu, page.Erreur);
        Assert.True(gardee());

        async Task<(ViewModelBase, string, Func<bool>)> Fiche()
        {
            var f = new DocumentFicheViewModel(api, Demo.IdTicket, () => { });
            await f.Charger();
            f.Tiers = "Primeur";
            await f.EnregistrerCommand.ExecuteAsync(null);
            // The fiche shows T.Fiche_Conflit and keeps the typed third party, still marked
            // modified.
            return (f, T.Fiche_Conflit, () => f.Tiers == "Primeur" && f.Modifie);
        }
        async Task<(ViewModelBase, string, Func<bool>)> Scenario()
        {
            var s = new ScenariosViewModel(api);
            await s.Charger();
            s.NouvelleHypotheseCommand.Execute(null);
            (s.Libelle, s.MontantTxt) = ("Travaux", "5");
            // The hypothesis save is not refused. Only the rename that follows fails, with the
            // exception's own message, while the name, the open pane and the label are kept.
            await s.EnregistrerHypotheseCommand.ExecuteAsync(null);
            s.NomScenario = "Été";
            await s.RenommerCommand.ExecuteAsync(null);
            return (s, "modifié ailleurs", () => s.NomScenario == "Été" && s.VoletOuvert && s.Libelle == "Travaux");
        }
    }
}
