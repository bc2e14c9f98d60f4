namespace RailEnterprise.Protocol.Messages;

/// <summary>Legge il corpo di un messaggio dal suo codice.</summary>
public static class MessageCodec
{
    /// <exception cref="ProtocolException">Il codice non ha un tipo, oppure il corpo non si legge.</exception>
    public static IMessage Read(MessageId id, ref SpanReader r) => id switch
    {
        MessageId.Hello => Hello.Read(ref r),
        MessageId.Ping => Ping.Read(ref r),
        MessageId.Subscribe => Subscribe.Read(ref r),
        MessageId.Command => CommandMessage.Read(ref r),
        MessageId.SetSpeed => SetSpeed.Read(ref r),
        MessageId.ListSaves => ListSaves.Read(ref r),
        MessageId.Save => Save.Read(ref r),
        MessageId.Load => Load.Read(ref r),
        MessageId.NewGame => NewGame.Read(ref r),
        MessageId.RequestDetail => RequestDetail.Read(ref r),
        MessageId.Welcome => Welcome.Read(ref r),
        MessageId.Reject => Reject.Read(ref r),
        MessageId.Pong => Pong.Read(ref r),
        MessageId.MapChunk => MapChunk.Read(ref r),
        MessageId.EntitySnapshot => EntitySnapshot.Read(ref r),
        MessageId.EntityDelta => EntityDelta.Read(ref r),
        MessageId.TrackWorks => TrackWorks.Read(ref r),
        MessageId.TrainMotion => TrainMotion.Read(ref r),
        MessageId.DailyDigest => DailyDigest.Read(ref r),
        MessageId.MaintenanceAlert => MaintenanceAlert.Read(ref r),
        MessageId.EmploymentReport => EmploymentReport.Read(ref r),
        MessageId.MarketTape => MarketTape.Read(ref r),
        MessageId.MaintenanceCard => MaintenanceCard.Read(ref r),
        MessageId.WorkshopRegister => WorkshopRegister.Read(ref r),
        MessageId.CompanyCard => CompanyCard.Read(ref r),
        MessageId.IndustryCard => IndustryCard.Read(ref r),
        MessageId.Chronicle => Chronicle.Read(ref r),
        MessageId.CommandResult => CommandResultMessage.Read(ref r),
        MessageId.Notification => Notification.Read(ref r),
        MessageId.SaveList => SaveList.Read(ref r),
        _ => throw new ProtocolException($"messaggio sconosciuto: {(ushort)id}"),
    };
}
