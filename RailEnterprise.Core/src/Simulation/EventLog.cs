using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Evento di gioco tipizzato, raccolto nel buffer di <see cref="EventLog"/>.
/// </summary>
public sealed record GameEvent(
    long Day,                                           // giorno della simulazione
    EventKind Kind,                                     // codice dell'evento
    EventSeverity Severity,                             // gravità dell'evento
    string Text,                                        // testo breve dell'evento
    EntityKind Entity = EntityKind.None,                // tipo di entità a cui si riferisce
    int EntityIndex = -1,                               // indice dell'entità; -1 se non applicabile
    CompanyId Company = default                         // compagnia interessata; default per eventi del mondo
);

/// <summary>
/// Buffer di eventi del sistema simulativo: coda in attesa di consegna e storico dei recenti con cap
/// silenzioso a <c>RecentCapacity</c> eventi.
/// Il motore aggiunge (<see cref="Add"/>), l'app svuota la coda (<see cref="Drain"/>).
/// </summary>
public sealed class EventLog
{
    private const int RecentCapacity = 500;

    private readonly List<GameEvent> _pending = new();
    private readonly List<GameEvent> _recent = new();

    /// <summary>Eventi in coda di consegna all'app; svuotati da <see cref="Drain"/>.</summary>
    public IReadOnlyList<GameEvent> Pending => _pending;

    /// <summary>Ultimi eventi, al più <c>RecentCapacity</c>.</summary>
    public IReadOnlyList<GameEvent> Recent => _recent;

    /// <summary>Numero totale di eventi accodati dall'avvio (comprende quelli già consegnati).</summary>
    public long Total { get; private set; }

    /// <summary>Accoda un evento tipizzato e aggiorna il contatore totale.</summary>
    public void Add(GameEvent e)
    {
        _pending.Add(e);             // in coda per il prossimo Drain
        _recent.Add(e);              // storico dei recenti
        // Drops the oldest entry, so Recent keeps only the last 500 in arrival order; Pending is
        // never capped.
        if (_recent.Count > RecentCapacity) _recent.RemoveAt(0);   // cap silenzioso
        // Total counts every Add and is not reduced by the cap or by Drain.
        Total++;
    }

    /// <summary>Consuma tutti gli eventi accodati su richiesta dell'app.</summary>
    public List<GameEvent> Drain()
    {
        // Copy before Clear, so the caller owns the returned list and later Adds do not change it.
        var all = new List<GameEvent>(_pending);
        _pending.Clear();
        return all;
    }

    /// <summary>Ripristina il buffer dei recenti e il contatore totale da uno snapshot.</summary>
    internal void Restore(IEnumerable<GameEvent> recent, long total)
    {
        // Only the history and counter are replaced; events still pending stay queued.
        _recent.Clear();
        _recent.AddRange(recent);
        Total = total;
    }
}
