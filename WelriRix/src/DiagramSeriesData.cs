namespace WelriRix
{
    /// <summary>
    /// Tag of a plotted series: legend position, axis (0 left, 1 right) and index of its parameter in
    /// the sub device's actual values
    /// </summary>
    class DiagramSeriesData
    {
        public DiagramSeriesData(int nPosition, int nAxisNr, int nParamIndex)
        {
            this.nPosition = nPosition;
            this.nAxisNr = nAxisNr;
            this.nParamIndex = nParamIndex;
        }

        public int nPosition { get; private set; }
        public int nAxisNr { get; private set; }
        public int nParamIndex { get; private set; }
    }
}
