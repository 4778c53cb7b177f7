// Agenda entry whose target the character reaches by teleporting (AgendaTeleportBehaviour) instead of walking.
public class TeleportAgendaEntry : BaseAgendaEntry
{
}
