namespace GraphEditor {
	// Время старта периодического квеста в редакторе графов (строка, как элемент QuestTemplate.start)
	public class QuestStartDateTime {
		public string dateTime;

		public QuestStartDateTime() {
		}

		public QuestStartDateTime(QuestStartDateTime startDateTime) {
			dateTime = startDateTime.dateTime;
		}
	}
}
