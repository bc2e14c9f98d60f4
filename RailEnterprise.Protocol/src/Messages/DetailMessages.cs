namespace RailEnterprise.Protocol.Messages;

/// <summary>
/// Scheda di dettaglio richiesta dal client sul bersaglio evidenziato (ADR 0037).
/// Il client la chiede con <see cref="RequestDetail"/>: la scheda è la vista massimale,
/// non si trasmette a tutti per ogni tick — solo a chi la guarda.
/// </summary>
public enum DetailKind : byte
{
    /// <summary>Scheda locomotore: composizione, manutenzione, usura, officina.</summary>
    TrainCard = 1,
    /// <summary>Registro dell'officina di un deposito: il bersaglio è l'indice del deposito.</summary>
    Workshop = 2,
    /// <summary>Il mercato del lavoro visto dall'impresa di chi chiede; il bersaglio non conta.</summary>
    Employment = 3,
    /// <summary>Scheda compagnia (D1).</summary>
    Company = 4,
    /// <summary>Scheda industria (D1) con flussi e spedizioni di domicilio.</summary>
    Industry = 5,
    /// <summary>Cronistoria materiale di una compagnia (D1).</summary>
    Chronicle = 6,
}

/// <summary>
/// Lo stato di manutenzione di un treno, così come lo vede il gioco: niente
/// "classe di problema", ma tre colori e due righe (ADR 0017).
/// </summary>
public enum TrainMaintenanceStatus : byte
{
    /// <summary>In esercizio — verde, nessuna riga.</summary>
    InService = 0,
    /// <summary>🔵 entrato in officina, può partire quando vuole.</summary>
    Booked = 1,
    /// <summary>🟡 in officina per un guasto accertato — fermo finché non riparte.</summary>
    InWorkshop = 2,
    /// <summary>🟡 guasto minore bloccante: in deroga per raggiungere una sede, oppure fermo.</summary>
    MinorFailure = 3,
    /// <summary>🔴 fermo in piena linea in attesa di assistenza.</summary>
    Stranded = 4,
    /// <summary>🔴 trainato da un assistente.</summary>
    Towed = 5,
}
