namespace DravoVik {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class T {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal T() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DravoVik.T", typeof(T).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string APropos_Texte {
            get {
                return ResourceManager.GetString("APropos_Texte", resourceCulture);
            }
        }
        
        internal static string AVenir_MoisParMois {
            get {
                return ResourceManager.GetString("AVenir_MoisParMois", resourceCulture);
            }
        }
        
        internal static string Commun_Abandonner {
            get {
                return ResourceManager.GetString("Commun_Abandonner", resourceCulture);
            }
        }
        
        internal static string Commun_Annuler {
            get {
                return ResourceManager.GetString("Commun_Annuler", resourceCulture);
            }
        }
        
        internal static string Commun_NomApp {
            get {
                return ResourceManager.GetString("Commun_NomApp", resourceCulture);
            }
        }
        
        internal static string Commun_OK {
            get {
                return ResourceManager.GetString("Commun_OK", resourceCulture);
            }
        }
        
        internal static string Commun_Retour {
            get {
                return ResourceManager.GetString("Commun_Retour", resourceCulture);
            }
        }
        
        internal static string Comptes_Creer {
            get {
                return ResourceManager.GetString("Comptes_Creer", resourceCulture);
            }
        }
        
        internal static string Comptes_Enregistrer {
            get {
                return ResourceManager.GetString("Comptes_Enregistrer", resourceCulture);
            }
        }
        
        internal static string Comptes_EnregistrerSolde {
            get {
                return ResourceManager.GetString("Comptes_EnregistrerSolde", resourceCulture);
            }
        }
        
        internal static string Comptes_Fermer {
            get {
                return ResourceManager.GetString("Comptes_Fermer", resourceCulture);
            }
        }
        
        internal static string Comptes_Iban {
            get {
                return ResourceManager.GetString("Comptes_Iban", resourceCulture);
            }
        }
        
        internal static string Comptes_Nom {
            get {
                return ResourceManager.GetString("Comptes_Nom", resourceCulture);
            }
        }
        
        internal static string Comptes_Nouveau {
            get {
                return ResourceManager.GetString("Comptes_Nouveau", resourceCulture);
            }
        }
        
        internal static string Comptes_Renommer {
            get {
                return ResourceManager.GetString("Comptes_Renommer", resourceCulture);
            }
        }
        
        internal static string Comptes_SaisirSolde {
            get {
                return ResourceManager.GetString("Comptes_SaisirSolde", resourceCulture);
            }
        }
        
        internal static string Comptes_Solde {
            get {
                return ResourceManager.GetString("Comptes_Solde", resourceCulture);
            }
        }
        
        internal static string Comptes_SoldeDateInvalide {
            get {
                return ResourceManager.GetString("Comptes_SoldeDateInvalide", resourceCulture);
            }
        }
        
        internal static string Comptes_SoldeEnregistre {
            get {
                return ResourceManager.GetString("Comptes_SoldeEnregistre", resourceCulture);
            }
        }
        
        internal static string Comptes_SoldeInvalide {
            get {
                return ResourceManager.GetString("Comptes_SoldeInvalide", resourceCulture);
            }
        }
        
        internal static string Comptes_Titre {
            get {
                return ResourceManager.GetString("Comptes_Titre", resourceCulture);
            }
        }
        
        internal static string Connexion_CreerCompte {
            get {
                return ResourceManager.GetString("Connexion_CreerCompte", resourceCulture);
            }
        }
        
        internal static string Connexion_DejaCompte {
            get {
                return ResourceManager.GetString("Connexion_DejaCompte", resourceCulture);
            }
        }
        
        internal static string Connexion_Email {
            get {
                return ResourceManager.GetString("Connexion_Email", resourceCulture);
            }
        }
        
        internal static string Connexion_MotDePasse {
            get {
                return ResourceManager.GetString("Connexion_MotDePasse", resourceCulture);
            }
        }
        
        internal static string Connexion_Oublie {
            get {
                return ResourceManager.GetString("Connexion_Oublie", resourceCulture);
            }
        }
        
        internal static string Connexion_OublieEmail {
            get {
                return ResourceManager.GetString("Connexion_OublieEmail", resourceCulture);
            }
        }
        
        internal static string Connexion_OublieEnvoye {
            get {
                return ResourceManager.GetString("Connexion_OublieEnvoye", resourceCulture);
            }
        }
        
        internal static string Connexion_SeConnecter {
            get {
                return ResourceManager.GetString("Connexion_SeConnecter", resourceCulture);
            }
        }
        
        internal static string Connexion_Titre {
            get {
                return ResourceManager.GetString("Connexion_Titre", resourceCulture);
            }
        }
        
        internal static string Ctx_Actualiser {
            get {
                return ResourceManager.GetString("Ctx_Actualiser", resourceCulture);
            }
        }
        
        internal static string Demo_Bandeau {
            get {
                return ResourceManager.GetString("Demo_Bandeau", resourceCulture);
            }
        }
        
        internal static string Demo_Essayer {
            get {
                return ResourceManager.GetString("Demo_Essayer", resourceCulture);
            }
        }
        
        internal static string Demo_Indisponible {
            get {
                return ResourceManager.GetString("Demo_Indisponible", resourceCulture);
            }
        }
        
        internal static string Demo_Quitter {
            get {
                return ResourceManager.GetString("Demo_Quitter", resourceCulture);
            }
        }
        
        internal static string Demo_SuffixeTitre {
            get {
                return ResourceManager.GetString("Demo_SuffixeTitre", resourceCulture);
            }
        }
        
        internal static string Dev_Bandeau {
            get {
                return ResourceManager.GetString("Dev_Bandeau", resourceCulture);
            }
        }
        
        internal static string Div_Annulation {
            get {
                return ResourceManager.GetString("Div_Annulation", resourceCulture);
            }
        }
        
        internal static string Documents_Apercu {
            get {
                return ResourceManager.GetString("Documents_Apercu", resourceCulture);
            }
        }
        
        internal static string Documents_ARapprocher {
            get {
                return ResourceManager.GetString("Documents_ARapprocher", resourceCulture);
            }
        }
        
        internal static string Documents_Date {
            get {
                return ResourceManager.GetString("Documents_Date", resourceCulture);
            }
        }
        
        internal static string Documents_Etat {
            get {
                return ResourceManager.GetString("Documents_Etat", resourceCulture);
            }
        }
        
        internal static string Documents_FichierImpossible {
            get {
                return ResourceManager.GetString("Documents_FichierImpossible", resourceCulture);
            }
        }
        
        internal static string Documents_OuvrirFiche {
            get {
                return ResourceManager.GetString("Documents_OuvrirFiche", resourceCulture);
            }
        }
        
        internal static string Documents_OuvrirFichier {
            get {
                return ResourceManager.GetString("Documents_OuvrirFichier", resourceCulture);
            }
        }
        
        internal static string Documents_PasApercu {
            get {
                return ResourceManager.GetString("Documents_PasApercu", resourceCulture);
            }
        }
        
        internal static string Documents_Sens {
            get {
                return ResourceManager.GetString("Documents_Sens", resourceCulture);
            }
        }
        
        internal static string Documents_Tiers {
            get {
                return ResourceManager.GetString("Documents_Tiers", resourceCulture);
            }
        }
        
        internal static string Documents_Titre {
            get {
                return ResourceManager.GetString("Documents_Titre", resourceCulture);
            }
        }
        
        internal static string Documents_Total {
            get {
                return ResourceManager.GetString("Documents_Total", resourceCulture);
            }
        }
        
        internal static string Documents_Tous {
            get {
                return ResourceManager.GetString("Documents_Tous", resourceCulture);
            }
        }
        
        internal static string Documents_Type {
            get {
                return ResourceManager.GetString("Documents_Type", resourceCulture);
            }
        }
        
        internal static string Ech_AideLibelle {
            get {
                return ResourceManager.GetString("Ech_AideLibelle", resourceCulture);
            }
        }
        
        internal static string Ech_AucunCompte {
            get {
                return ResourceManager.GetString("Ech_AucunCompte", resourceCulture);
            }
        }
        
        internal static string Ech_ConfirmerSupprimer {
            get {
                return ResourceManager.GetString("Ech_ConfirmerSupprimer", resourceCulture);
            }
        }
        
        internal static string Ech_DateManquante {
            get {
                return ResourceManager.GetString("Ech_DateManquante", resourceCulture);
            }
        }
        
        internal static string Ech_Debut {
            get {
                return ResourceManager.GetString("Ech_Debut", resourceCulture);
            }
        }
        
        internal static string Ech_Depenses {
            get {
                return ResourceManager.GetString("Ech_Depenses", resourceCulture);
            }
        }
        
        internal static string Ech_EnFaire {
            get {
                return ResourceManager.GetString("Ech_EnFaire", resourceCulture);
            }
        }
        
        internal static string Ech_Fin {
            get {
                return ResourceManager.GetString("Ech_Fin", resourceCulture);
            }
        }
        
        internal static string Ech_FinAvantDebut {
            get {
                return ResourceManager.GetString("Ech_FinAvantDebut", resourceCulture);
            }
        }
        
        internal static string Ech_FinFacultative {
            get {
                return ResourceManager.GetString("Ech_FinFacultative", resourceCulture);
            }
        }
        
        internal static string Ech_Frequence {
            get {
                return ResourceManager.GetString("Ech_Frequence", resourceCulture);
            }
        }
        
        internal static string Ech_Jour {
            get {
                return ResourceManager.GetString("Ech_Jour", resourceCulture);
            }
        }
        
        internal static string Ech_JourInvalide {
            get {
                return ResourceManager.GetString("Ech_JourInvalide", resourceCulture);
            }
        }
        
        internal static string Ech_LibelleVide {
            get {
                return ResourceManager.GetString("Ech_LibelleVide", resourceCulture);
            }
        }
        
        internal static string Ech_MontantInvalide {
            get {
                return ResourceManager.GetString("Ech_MontantInvalide", resourceCulture);
            }
        }
        
        internal static string Ech_Nouvelle {
            get {
                return ResourceManager.GetString("Ech_Nouvelle", resourceCulture);
            }
        }
        
        internal static string Ech_Prochaine {
            get {
                return ResourceManager.GetString("Ech_Prochaine", resourceCulture);
            }
        }
        
        internal static string Ech_Recettes {
            get {
                return ResourceManager.GetString("Ech_Recettes", resourceCulture);
            }
        }
        
        internal static string Ech_Sens {
            get {
                return ResourceManager.GetString("Ech_Sens", resourceCulture);
            }
        }
        
        internal static string Ech_Supprimer {
            get {
                return ResourceManager.GetString("Ech_Supprimer", resourceCulture);
            }
        }
        
        internal static string Ech_Toutes {
            get {
                return ResourceManager.GetString("Ech_Toutes", resourceCulture);
            }
        }
        
        internal static string Envoi_EnAttente {
            get {
                return ResourceManager.GetString("Envoi_EnAttente", resourceCulture);
            }
        }
        
        internal static string Envoi_Fichiers {
            get {
                return ResourceManager.GetString("Envoi_Fichiers", resourceCulture);
            }
        }
        
        internal static string Envoi_Photos {
            get {
                return ResourceManager.GetString("Envoi_Photos", resourceCulture);
            }
        }
        
        internal static string Envoi_Plusieurs {
            get {
                return ResourceManager.GetString("Envoi_Plusieurs", resourceCulture);
            }
        }
        
        internal static string Envoi_Question {
            get {
                return ResourceManager.GetString("Envoi_Question", resourceCulture);
            }
        }
        
        internal static string Envoi_Refusees {
            get {
                return ResourceManager.GetString("Envoi_Refusees", resourceCulture);
            }
        }
        
        internal static string Err_Conflit {
            get {
                return ResourceManager.GetString("Err_Conflit", resourceCulture);
            }
        }
        
        internal static string Err_corps_invalide {
            get {
                return ResourceManager.GetString("Err_corps_invalide", resourceCulture);
            }
        }
        
        internal static string Err_email_deja_utilise {
            get {
                return ResourceManager.GetString("Err_email_deja_utilise", resourceCulture);
            }
        }
        
        internal static string Err_email_non_verifie {
            get {
                return ResourceManager.GetString("Err_email_non_verifie", resourceCulture);
            }
        }
        
        internal static string Err_iban_deja_pris {
            get {
                return ResourceManager.GetString("Err_iban_deja_pris", resourceCulture);
            }
        }
        
        internal static string Err_identifiants_invalides {
            get {
                return ResourceManager.GetString("Err_identifiants_invalides", resourceCulture);
            }
        }
        
        internal static string Err_Inconnue {
            get {
                return ResourceManager.GetString("Err_Inconnue", resourceCulture);
            }
        }
        
        internal static string Err_lien_invalide {
            get {
                return ResourceManager.GetString("Err_lien_invalide", resourceCulture);
            }
        }
        
        internal static string Err_mot_de_passe_faible {
            get {
                return ResourceManager.GetString("Err_mot_de_passe_faible", resourceCulture);
            }
        }
        
        internal static string Err_mot_de_passe_incorrect {
            get {
                return ResourceManager.GetString("Err_mot_de_passe_incorrect", resourceCulture);
            }
        }
        
        internal static string Err_mouvement_compte_prive {
            get {
                return ResourceManager.GetString("Err_mouvement_compte_prive", resourceCulture);
            }
        }
        
        internal static string Err_mouvement_deja_rapproche {
            get {
                return ResourceManager.GetString("Err_mouvement_deja_rapproche", resourceCulture);
            }
        }
        
        internal static string Err_Reseau {
            get {
                return ResourceManager.GetString("Err_Reseau", resourceCulture);
            }
        }
        
        internal static string Err_Session {
            get {
                return ResourceManager.GetString("Err_Session", resourceCulture);
            }
        }
        
        internal static string Err_Trousseau {
            get {
                return ResourceManager.GetString("Err_Trousseau", resourceCulture);
            }
        }
        
        internal static string Err_TrousseauWindows {
            get {
                return ResourceManager.GetString("Err_TrousseauWindows", resourceCulture);
            }
        }
        
        internal static string Err_version_perimee {
            get {
                return ResourceManager.GetString("Err_version_perimee", resourceCulture);
            }
        }
        
        internal static string Fiche_AjouterLigne {
            get {
                return ResourceManager.GetString("Fiche_AjouterLigne", resourceCulture);
            }
        }
        
        internal static string Fiche_AucunLibre {
            get {
                return ResourceManager.GetString("Fiche_AucunLibre", resourceCulture);
            }
        }
        
        internal static string Fiche_Conflit {
            get {
                return ResourceManager.GetString("Fiche_Conflit", resourceCulture);
            }
        }
        
        internal static string Fiche_Date {
            get {
                return ResourceManager.GetString("Fiche_Date", resourceCulture);
            }
        }
        
        internal static string Fiche_DateInvalide {
            get {
                return ResourceManager.GetString("Fiche_DateInvalide", resourceCulture);
            }
        }
        
        internal static string Fiche_Defaire {
            get {
                return ResourceManager.GetString("Fiche_Defaire", resourceCulture);
            }
        }
        
        internal static string Fiche_Designation {
            get {
                return ResourceManager.GetString("Fiche_Designation", resourceCulture);
            }
        }
        
        internal static string Fiche_DesignationVide {
            get {
                return ResourceManager.GetString("Fiche_DesignationVide", resourceCulture);
            }
        }
        
        internal static string Fiche_Enregistre {
            get {
                return ResourceManager.GetString("Fiche_Enregistre", resourceCulture);
            }
        }
        
        internal static string Fiche_Enregistrer {
            get {
                return ResourceManager.GetString("Fiche_Enregistrer", resourceCulture);
            }
        }
        
        internal static string Fiche_Fermer {
            get {
                return ResourceManager.GetString("Fiche_Fermer", resourceCulture);
            }
        }
        
        internal static string Fiche_Lignes {
            get {
                return ResourceManager.GetString("Fiche_Lignes", resourceCulture);
            }
        }
        
        internal static string Fiche_Montant {
            get {
                return ResourceManager.GetString("Fiche_Montant", resourceCulture);
            }
        }
        
        internal static string Fiche_MontantInvalide {
            get {
                return ResourceManager.GetString("Fiche_MontantInvalide", resourceCulture);
            }
        }
        
        internal static string Fiche_PrixUnitaire {
            get {
                return ResourceManager.GetString("Fiche_PrixUnitaire", resourceCulture);
            }
        }
        
        internal static string Fiche_PrixUnitaireTTC {
            get {
                return ResourceManager.GetString("Fiche_PrixUnitaireTTC", resourceCulture);
            }
        }
        
        internal static string Fiche_Quantite {
            get {
                return ResourceManager.GetString("Fiche_Quantite", resourceCulture);
            }
        }
        
        internal static string Fiche_Rapprochement {
            get {
                return ResourceManager.GetString("Fiche_Rapprochement", resourceCulture);
            }
        }
        
        internal static string Fiche_Rapprocher {
            get {
                return ResourceManager.GetString("Fiche_Rapprocher", resourceCulture);
            }
        }
        
        internal static string Fiche_Recharger {
            get {
                return ResourceManager.GetString("Fiche_Recharger", resourceCulture);
            }
        }
        
        internal static string Fiche_SupprimerLigne {
            get {
                return ResourceManager.GetString("Fiche_SupprimerLigne", resourceCulture);
            }
        }
        
        internal static string Fiche_Tiers {
            get {
                return ResourceManager.GetString("Fiche_Tiers", resourceCulture);
            }
        }
        
        internal static string Fiche_Titre {
            get {
                return ResourceManager.GetString("Fiche_Titre", resourceCulture);
            }
        }
        
        internal static string Fiche_TitreBulletin {
            get {
                return ResourceManager.GetString("Fiche_TitreBulletin", resourceCulture);
            }
        }
        
        internal static string Fiche_TitreFacture {
            get {
                return ResourceManager.GetString("Fiche_TitreFacture", resourceCulture);
            }
        }
        
        internal static string Fiche_TitreReleve {
            get {
                return ResourceManager.GetString("Fiche_TitreReleve", resourceCulture);
            }
        }
        
        internal static string Fiche_Total {
            get {
                return ResourceManager.GetString("Fiche_Total", resourceCulture);
            }
        }
        
        internal static string Fiche_TotalLignes {
            get {
                return ResourceManager.GetString("Fiche_TotalLignes", resourceCulture);
            }
        }
        
        internal static string Fiche_Tva {
            get {
                return ResourceManager.GetString("Fiche_Tva", resourceCulture);
            }
        }
        
        internal static string Freq_0 {
            get {
                return ResourceManager.GetString("Freq_0", resourceCulture);
            }
        }
        
        internal static string Freq_1 {
            get {
                return ResourceManager.GetString("Freq_1", resourceCulture);
            }
        }
        
        internal static string Freq_12 {
            get {
                return ResourceManager.GetString("Freq_12", resourceCulture);
            }
        }
        
        internal static string Freq_2 {
            get {
                return ResourceManager.GetString("Freq_2", resourceCulture);
            }
        }
        
        internal static string Freq_3 {
            get {
                return ResourceManager.GetString("Freq_3", resourceCulture);
            }
        }
        
        internal static string Freq_6 {
            get {
                return ResourceManager.GetString("Freq_6", resourceCulture);
            }
        }
        
        internal static string Hyp_Nouvelle {
            get {
                return ResourceManager.GetString("Hyp_Nouvelle", resourceCulture);
            }
        }
        
        internal static string Import_Choisir {
            get {
                return ResourceManager.GetString("Import_Choisir", resourceCulture);
            }
        }
        
        internal static string Import_Etat_a_lire {
            get {
                return ResourceManager.GetString("Import_Etat_a_lire", resourceCulture);
            }
        }
        
        internal static string Import_Etat_a_verifier {
            get {
                return ResourceManager.GetString("Import_Etat_a_verifier", resourceCulture);
            }
        }
        
        internal static string Import_Etat_erreur {
            get {
                return ResourceManager.GetString("Import_Etat_erreur", resourceCulture);
            }
        }
        
        internal static string Import_Etat_lu {
            get {
                return ResourceManager.GetString("Import_Etat_lu", resourceCulture);
            }
        }
        
        internal static string Import_Fermer {
            get {
                return ResourceManager.GetString("Import_Fermer", resourceCulture);
            }
        }
        
        internal static string Import_Glisser {
            get {
                return ResourceManager.GetString("Import_Glisser", resourceCulture);
            }
        }
        
        internal static string Import_Titre {
            get {
                return ResourceManager.GetString("Import_Titre", resourceCulture);
            }
        }
        
        internal static string Import_Vide {
            get {
                return ResourceManager.GetString("Import_Vide", resourceCulture);
            }
        }
        
        internal static string Inscription_Langue {
            get {
                return ResourceManager.GetString("Inscription_Langue", resourceCulture);
            }
        }
        
        internal static string Inscription_NomFoyer {
            get {
                return ResourceManager.GetString("Inscription_NomFoyer", resourceCulture);
            }
        }
        
        internal static string Inscription_Titre {
            get {
                return ResourceManager.GetString("Inscription_Titre", resourceCulture);
            }
        }
        
        internal static string Inscription_Valider {
            get {
                return ResourceManager.GetString("Inscription_Valider", resourceCulture);
            }
        }
        
        internal static string Inviter_Envoye {
            get {
                return ResourceManager.GetString("Inviter_Envoye", resourceCulture);
            }
        }
        
        internal static string Inviter_Envoyer {
            get {
                return ResourceManager.GetString("Inviter_Envoyer", resourceCulture);
            }
        }
        
        internal static string Inviter_Titre {
            get {
                return ResourceManager.GetString("Inviter_Titre", resourceCulture);
            }
        }
        
        internal static string Lien_Enregistrer {
            get {
                return ResourceManager.GetString("Lien_Enregistrer", resourceCulture);
            }
        }
        
        internal static string Lien_Invalide {
            get {
                return ResourceManager.GetString("Lien_Invalide", resourceCulture);
            }
        }
        
        internal static string Lien_InviteDetail {
            get {
                return ResourceManager.GetString("Lien_InviteDetail", resourceCulture);
            }
        }
        
        internal static string Lien_InviteTitre {
            get {
                return ResourceManager.GetString("Lien_InviteTitre", resourceCulture);
            }
        }
        
        internal static string Lien_MotDePasseCourt {
            get {
                return ResourceManager.GetString("Lien_MotDePasseCourt", resourceCulture);
            }
        }
        
        internal static string Lien_Reinitialise {
            get {
                return ResourceManager.GetString("Lien_Reinitialise", resourceCulture);
            }
        }
        
        internal static string Lien_ReinitTitre {
            get {
                return ResourceManager.GetString("Lien_ReinitTitre", resourceCulture);
            }
        }
        
        internal static string Lien_Verifie {
            get {
                return ResourceManager.GetString("Lien_Verifie", resourceCulture);
            }
        }
        
        internal static string MAJ_ADejour {
            get {
                return ResourceManager.GetString("MAJ_ADejour", resourceCulture);
            }
        }
        
        internal static string MAJ_Connexion {
            get {
                return ResourceManager.GetString("MAJ_Connexion", resourceCulture);
            }
        }
        
        internal static string MAJ_Echec {
            get {
                return ResourceManager.GetString("MAJ_Echec", resourceCulture);
            }
        }
        
        internal static string MAJ_Installation {
            get {
                return ResourceManager.GetString("MAJ_Installation", resourceCulture);
            }
        }
        
        internal static string MAJ_InstallerMaintenant {
            get {
                return ResourceManager.GetString("MAJ_InstallerMaintenant", resourceCulture);
            }
        }
        
        internal static string MAJ_InstallerQuestion {
            get {
                return ResourceManager.GetString("MAJ_InstallerQuestion", resourceCulture);
            }
        }
        
        internal static string MAJ_Manuelle {
            get {
                return ResourceManager.GetString("MAJ_Manuelle", resourceCulture);
            }
        }
        
        internal static string MAJ_Mettre {
            get {
                return ResourceManager.GetString("MAJ_Mettre", resourceCulture);
            }
        }
        
        internal static string MAJ_NouvelleSousTitre {
            get {
                return ResourceManager.GetString("MAJ_NouvelleSousTitre", resourceCulture);
            }
        }
        
        internal static string MAJ_NouvelleSousTitreWindows {
            get {
                return ResourceManager.GetString("MAJ_NouvelleSousTitreWindows", resourceCulture);
            }
        }
        
        internal static string MAJ_NouvelleTitre {
            get {
                return ResourceManager.GetString("MAJ_NouvelleTitre", resourceCulture);
            }
        }
        
        internal static string MAJ_PlusTard {
            get {
                return ResourceManager.GetString("MAJ_PlusTard", resourceCulture);
            }
        }
        
        internal static string MAJ_QuitterPourInstaller {
            get {
                return ResourceManager.GetString("MAJ_QuitterPourInstaller", resourceCulture);
            }
        }
        
        internal static string MAJ_QuoiDeNeufSousTitre {
            get {
                return ResourceManager.GetString("MAJ_QuoiDeNeufSousTitre", resourceCulture);
            }
        }
        
        internal static string MAJ_QuoiDeNeufTitre {
            get {
                return ResourceManager.GetString("MAJ_QuoiDeNeufTitre", resourceCulture);
            }
        }
        
        internal static string MAJ_SansNotes {
            get {
                return ResourceManager.GetString("MAJ_SansNotes", resourceCulture);
            }
        }
        
        internal static string MAJ_SiteInjoignable {
            get {
                return ResourceManager.GetString("MAJ_SiteInjoignable", resourceCulture);
            }
        }
        
        internal static string MAJ_Taille {
            get {
                return ResourceManager.GetString("MAJ_Taille", resourceCulture);
            }
        }
        
        internal static string MAJ_TailleSeule {
            get {
                return ResourceManager.GetString("MAJ_TailleSeule", resourceCulture);
            }
        }
        
        internal static string MAJ_Telechargement {
            get {
                return ResourceManager.GetString("MAJ_Telechargement", resourceCulture);
            }
        }
        
        internal static string MAJ_TelechargementEchec {
            get {
                return ResourceManager.GetString("MAJ_TelechargementEchec", resourceCulture);
            }
        }
        
        internal static string Menu_AfficherMenu {
            get {
                return ResourceManager.GetString("Menu_AfficherMenu", resourceCulture);
            }
        }
        
        internal static string Menu_Aide {
            get {
                return ResourceManager.GetString("Menu_Aide", resourceCulture);
            }
        }
        
        internal static string Menu_APropos {
            get {
                return ResourceManager.GetString("Menu_APropos", resourceCulture);
            }
        }
        
        internal static string Menu_AVenir {
            get {
                return ResourceManager.GetString("Menu_AVenir", resourceCulture);
            }
        }
        
        internal static string Menu_Comptes {
            get {
                return ResourceManager.GetString("Menu_Comptes", resourceCulture);
            }
        }
        
        internal static string Menu_Documents {
            get {
                return ResourceManager.GetString("Menu_Documents", resourceCulture);
            }
        }
        
        internal static string Menu_Fichier {
            get {
                return ResourceManager.GetString("Menu_Fichier", resourceCulture);
            }
        }
        
        internal static string Menu_Inviter {
            get {
                return ResourceManager.GetString("Menu_Inviter", resourceCulture);
            }
        }
        
        internal static string Menu_MiseAJour {
            get {
                return ResourceManager.GetString("Menu_MiseAJour", resourceCulture);
            }
        }
        
        internal static string Menu_MiseAJourBouton {
            get {
                return ResourceManager.GetString("Menu_MiseAJourBouton", resourceCulture);
            }
        }
        
        internal static string Menu_Mois {
            get {
                return ResourceManager.GetString("Menu_Mois", resourceCulture);
            }
        }
        
        internal static string Menu_Mouvements {
            get {
                return ResourceManager.GetString("Menu_Mouvements", resourceCulture);
            }
        }
        
        internal static string Menu_Previsionnel {
            get {
                return ResourceManager.GetString("Menu_Previsionnel", resourceCulture);
            }
        }
        
        internal static string Menu_Quitter {
            get {
                return ResourceManager.GetString("Menu_Quitter", resourceCulture);
            }
        }
        
        internal static string Menu_Rechercher {
            get {
                return ResourceManager.GetString("Menu_Rechercher", resourceCulture);
            }
        }
        
        internal static string Menu_ReduireMenu {
            get {
                return ResourceManager.GetString("Menu_ReduireMenu", resourceCulture);
            }
        }
        
        internal static string Menu_Reglages {
            get {
                return ResourceManager.GetString("Menu_Reglages", resourceCulture);
            }
        }
        
        internal static string Menu_SiteApp {
            get {
                return ResourceManager.GetString("Menu_SiteApp", resourceCulture);
            }
        }
        
        internal static string Menu_Supprimer {
            get {
                return ResourceManager.GetString("Menu_Supprimer", resourceCulture);
            }
        }
        
        internal static string Mois_ARapprocher {
            get {
                return ResourceManager.GetString("Mois_ARapprocher", resourceCulture);
            }
        }
        
        internal static string Mois_Aucun {
            get {
                return ResourceManager.GetString("Mois_Aucun", resourceCulture);
            }
        }
        
        internal static string Mois_AVerifier {
            get {
                return ResourceManager.GetString("Mois_AVerifier", resourceCulture);
            }
        }
        
        internal static string Mois_Depenses {
            get {
                return ResourceManager.GetString("Mois_Depenses", resourceCulture);
            }
        }
        
        internal static string Mois_Derniers {
            get {
                return ResourceManager.GetString("Mois_Derniers", resourceCulture);
            }
        }
        
        internal static string Mois_EnErreur {
            get {
                return ResourceManager.GetString("Mois_EnErreur", resourceCulture);
            }
        }
        
        internal static string Mois_ImporterDepense {
            get {
                return ResourceManager.GetString("Mois_ImporterDepense", resourceCulture);
            }
        }
        
        internal static string Mois_ImporterRecette {
            get {
                return ResourceManager.GetString("Mois_ImporterRecette", resourceCulture);
            }
        }
        
        internal static string Mois_PointBas {
            get {
                return ResourceManager.GetString("Mois_PointBas", resourceCulture);
            }
        }
        
        internal static string Mois_PointBasMois {
            get {
                return ResourceManager.GetString("Mois_PointBasMois", resourceCulture);
            }
        }
        
        internal static string Mois_Precedent {
            get {
                return ResourceManager.GetString("Mois_Precedent", resourceCulture);
            }
        }
        
        internal static string Mois_Recettes {
            get {
                return ResourceManager.GetString("Mois_Recettes", resourceCulture);
            }
        }
        
        internal static string Mois_Solde {
            get {
                return ResourceManager.GetString("Mois_Solde", resourceCulture);
            }
        }
        
        internal static string Mois_Suivant {
            get {
                return ResourceManager.GetString("Mois_Suivant", resourceCulture);
            }
        }
        
        internal static string Mois_VoirPrevisionnel {
            get {
                return ResourceManager.GetString("Mois_VoirPrevisionnel", resourceCulture);
            }
        }
        
        internal static string Mouvements_AucunDocument {
            get {
                return ResourceManager.GetString("Mouvements_AucunDocument", resourceCulture);
            }
        }
        
        internal static string Mouvements_Compte {
            get {
                return ResourceManager.GetString("Mouvements_Compte", resourceCulture);
            }
        }
        
        internal static string Mouvements_Date {
            get {
                return ResourceManager.GetString("Mouvements_Date", resourceCulture);
            }
        }
        
        internal static string Mouvements_Document {
            get {
                return ResourceManager.GetString("Mouvements_Document", resourceCulture);
            }
        }
        
        internal static string Mouvements_DocumentRapproche {
            get {
                return ResourceManager.GetString("Mouvements_DocumentRapproche", resourceCulture);
            }
        }
        
        internal static string Mouvements_Libelle {
            get {
                return ResourceManager.GetString("Mouvements_Libelle", resourceCulture);
            }
        }
        
        internal static string Mouvements_Montant {
            get {
                return ResourceManager.GetString("Mouvements_Montant", resourceCulture);
            }
        }
        
        internal static string Mouvements_OuvrirDocument {
            get {
                return ResourceManager.GetString("Mouvements_OuvrirDocument", resourceCulture);
            }
        }
        
        internal static string Mouvements_Titre {
            get {
                return ResourceManager.GetString("Mouvements_Titre", resourceCulture);
            }
        }
        
        internal static string Mouvements_TousComptes {
            get {
                return ResourceManager.GetString("Mouvements_TousComptes", resourceCulture);
            }
        }
        
        internal static string Note_erreur_lecture {
            get {
                return ResourceManager.GetString("Note_erreur_lecture", resourceCulture);
            }
        }
        
        internal static string Note_lecture_abandonnee {
            get {
                return ResourceManager.GetString("Note_lecture_abandonnee", resourceCulture);
            }
        }
        
        internal static string Note_ocr_absent {
            get {
                return ResourceManager.GetString("Note_ocr_absent", resourceCulture);
            }
        }
        
        internal static string Note_ocr_echec {
            get {
                return ResourceManager.GetString("Note_ocr_echec", resourceCulture);
            }
        }
        
        internal static string Page_ABientot {
            get {
                return ResourceManager.GetString("Page_ABientot", resourceCulture);
            }
        }
        
        internal static string Page_Filtre {
            get {
                return ResourceManager.GetString("Page_Filtre", resourceCulture);
            }
        }
        
        internal static string Photo_Ticket {
            get {
                return ResourceManager.GetString("Photo_Ticket", resourceCulture);
            }
        }
        
        internal static string Prev_AucunScenario {
            get {
                return ResourceManager.GetString("Prev_AucunScenario", resourceCulture);
            }
        }
        
        internal static string Prev_DepensesEstimees {
            get {
                return ResourceManager.GetString("Prev_DepensesEstimees", resourceCulture);
            }
        }
        
        internal static string Prev_DepensesFixees {
            get {
                return ResourceManager.GetString("Prev_DepensesFixees", resourceCulture);
            }
        }
        
        internal static string Prev_DouzeMois {
            get {
                return ResourceManager.GetString("Prev_DouzeMois", resourceCulture);
            }
        }
        
        internal static string Prev_LigneDepenses {
            get {
                return ResourceManager.GetString("Prev_LigneDepenses", resourceCulture);
            }
        }
        
        internal static string Prev_LigneDepensesEstimees {
            get {
                return ResourceManager.GetString("Prev_LigneDepensesEstimees", resourceCulture);
            }
        }
        
        internal static string Prev_LigneDepensesFixees {
            get {
                return ResourceManager.GetString("Prev_LigneDepensesFixees", resourceCulture);
            }
        }
        
        internal static string Prev_LigneEcheances {
            get {
                return ResourceManager.GetString("Prev_LigneEcheances", resourceCulture);
            }
        }
        
        internal static string Prev_LigneHypotheses {
            get {
                return ResourceManager.GetString("Prev_LigneHypotheses", resourceCulture);
            }
        }
        
        internal static string Prev_LigneRecettes {
            get {
                return ResourceManager.GetString("Prev_LigneRecettes", resourceCulture);
            }
        }
        
        internal static string Prev_LigneSoldeDebut {
            get {
                return ResourceManager.GetString("Prev_LigneSoldeDebut", resourceCulture);
            }
        }
        
        internal static string Prev_LigneSoldeFin {
            get {
                return ResourceManager.GetString("Prev_LigneSoldeFin", resourceCulture);
            }
        }
        
        internal static string Prev_LigneSoldeFinReel {
            get {
                return ResourceManager.GetString("Prev_LigneSoldeFinReel", resourceCulture);
            }
        }
        
        internal static string Prev_Modifier {
            get {
                return ResourceManager.GetString("Prev_Modifier", resourceCulture);
            }
        }
        
        internal static string Prev_ModifierDepenses {
            get {
                return ResourceManager.GetString("Prev_ModifierDepenses", resourceCulture);
            }
        }
        
        internal static string Prev_MontantInvalide {
            get {
                return ResourceManager.GetString("Prev_MontantInvalide", resourceCulture);
            }
        }
        
        internal static string Prev_MontantParMois {
            get {
                return ResourceManager.GetString("Prev_MontantParMois", resourceCulture);
            }
        }
        
        internal static string Prev_OngletEcheances {
            get {
                return ResourceManager.GetString("Prev_OngletEcheances", resourceCulture);
            }
        }
        
        internal static string Prev_OngletScenarios {
            get {
                return ResourceManager.GetString("Prev_OngletScenarios", resourceCulture);
            }
        }
        
        internal static string Prev_OngletTableau {
            get {
                return ResourceManager.GetString("Prev_OngletTableau", resourceCulture);
            }
        }
        
        internal static string Prev_PointBas {
            get {
                return ResourceManager.GetString("Prev_PointBas", resourceCulture);
            }
        }
        
        internal static string Prev_PointBasSansSimulation {
            get {
                return ResourceManager.GetString("Prev_PointBasSansSimulation", resourceCulture);
            }
        }
        
        internal static string Prev_Prochaines {
            get {
                return ResourceManager.GetString("Prev_Prochaines", resourceCulture);
            }
        }
        
        internal static string Prev_RevenirEstimation {
            get {
                return ResourceManager.GetString("Prev_RevenirEstimation", resourceCulture);
            }
        }
        
        internal static string Prev_RienPrevu {
            get {
                return ResourceManager.GetString("Prev_RienPrevu", resourceCulture);
            }
        }
        
        internal static string Prev_Simuler {
            get {
                return ResourceManager.GetString("Prev_Simuler", resourceCulture);
            }
        }
        
        internal static string Prev_SoldeAncien {
            get {
                return ResourceManager.GetString("Prev_SoldeAncien", resourceCulture);
            }
        }
        
        internal static string Prev_SoldeAu {
            get {
                return ResourceManager.GetString("Prev_SoldeAu", resourceCulture);
            }
        }
        
        internal static string Prev_SoldeInconnu {
            get {
                return ResourceManager.GetString("Prev_SoldeInconnu", resourceCulture);
            }
        }
        
        internal static string Prev_Total {
            get {
                return ResourceManager.GetString("Prev_Total", resourceCulture);
            }
        }
        
        internal static string Principal_Bienvenue {
            get {
                return ResourceManager.GetString("Principal_Bienvenue", resourceCulture);
            }
        }
        
        internal static string Principal_Deconnecter {
            get {
                return ResourceManager.GetString("Principal_Deconnecter", resourceCulture);
            }
        }
        
        internal static string Recherche_Aucun {
            get {
                return ResourceManager.GetString("Recherche_Aucun", resourceCulture);
            }
        }
        
        internal static string Recherche_Ouvrir {
            get {
                return ResourceManager.GetString("Recherche_Ouvrir", resourceCulture);
            }
        }
        
        internal static string Recherche_Placeholder {
            get {
                return ResourceManager.GetString("Recherche_Placeholder", resourceCulture);
            }
        }
        
        internal static string Recherche_Resume {
            get {
                return ResourceManager.GetString("Recherche_Resume", resourceCulture);
            }
        }
        
        internal static string Recherche_Taper {
            get {
                return ResourceManager.GetString("Recherche_Taper", resourceCulture);
            }
        }
        
        internal static string Sce_Aide {
            get {
                return ResourceManager.GetString("Sce_Aide", resourceCulture);
            }
        }
        
        internal static string Sce_ConfirmerSupprimer {
            get {
                return ResourceManager.GetString("Sce_ConfirmerSupprimer", resourceCulture);
            }
        }
        
        internal static string Sce_Nom {
            get {
                return ResourceManager.GetString("Sce_Nom", resourceCulture);
            }
        }
        
        internal static string Sce_Nouveau {
            get {
                return ResourceManager.GetString("Sce_Nouveau", resourceCulture);
            }
        }
        
        internal static string Sce_Renommer {
            get {
                return ResourceManager.GetString("Sce_Renommer", resourceCulture);
            }
        }
        
        internal static string Sce_Supprimer {
            get {
                return ResourceManager.GetString("Sce_Supprimer", resourceCulture);
            }
        }
        
        internal static string Sens_Depense {
            get {
                return ResourceManager.GetString("Sens_Depense", resourceCulture);
            }
        }
        
        internal static string Sens_Recette {
            get {
                return ResourceManager.GetString("Sens_Recette", resourceCulture);
            }
        }
        
        internal static string Sug_Ajouter {
            get {
                return ResourceManager.GetString("Sug_Ajouter", resourceCulture);
            }
        }
        
        internal static string Sug_Detail {
            get {
                return ResourceManager.GetString("Sug_Detail", resourceCulture);
            }
        }
        
        internal static string Sug_Ignorer {
            get {
                return ResourceManager.GetString("Sug_Ignorer", resourceCulture);
            }
        }
        
        internal static string Sug_Titre {
            get {
                return ResourceManager.GetString("Sug_Titre", resourceCulture);
            }
        }
        
        internal static string Supprimer_Annuler {
            get {
                return ResourceManager.GetString("Supprimer_Annuler", resourceCulture);
            }
        }
        
        internal static string Supprimer_Autre {
            get {
                return ResourceManager.GetString("Supprimer_Autre", resourceCulture);
            }
        }
        
        internal static string Supprimer_Confirmer {
            get {
                return ResourceManager.GetString("Supprimer_Confirmer", resourceCulture);
            }
        }
        
        internal static string Supprimer_Dernier {
            get {
                return ResourceManager.GetString("Supprimer_Dernier", resourceCulture);
            }
        }
        
        internal static string Supprimer_Fait {
            get {
                return ResourceManager.GetString("Supprimer_Fait", resourceCulture);
            }
        }
        
        internal static string Supprimer_FaitFoyer {
            get {
                return ResourceManager.GetString("Supprimer_FaitFoyer", resourceCulture);
            }
        }
        
        internal static string Supprimer_Neutre {
            get {
                return ResourceManager.GetString("Supprimer_Neutre", resourceCulture);
            }
        }
        
        internal static string Supprimer_Titre {
            get {
                return ResourceManager.GetString("Supprimer_Titre", resourceCulture);
            }
        }
        
        internal static string Type_Bulletin {
            get {
                return ResourceManager.GetString("Type_Bulletin", resourceCulture);
            }
        }
        
        internal static string Type_Facture {
            get {
                return ResourceManager.GetString("Type_Facture", resourceCulture);
            }
        }
        
        internal static string Type_Releve {
            get {
                return ResourceManager.GetString("Type_Releve", resourceCulture);
            }
        }
        
        internal static string Type_Ticket {
            get {
                return ResourceManager.GetString("Type_Ticket", resourceCulture);
            }
        }
        
        internal static string Type_Vente {
            get {
                return ResourceManager.GetString("Type_Vente", resourceCulture);
            }
        }
        
        internal static string VM_Modifiee {
            get {
                return ResourceManager.GetString("VM_Modifiee", resourceCulture);
            }
        }
    }
}
