CREATE TABLE Empresa (
   EmpresaId INTEGER PRIMARY KEY,
   EmpresaRUC INTEGER NOT NULL,
   EmpresaRazonSocial TEXT NOT NULL,
   EmpresaDomicilio TEXT NOT NULL,
   EmpresaCdgDgiSucPrincipal INTEGER NOT NULL
);
CREATE TABLE Instalacion (
   EmpresaId INTEGER NOT NULL REFERENCES Empresa,
   InstalacionId TEXT NOT NULL,
   PRIMARY KEY (EmpresaId, InstalacionId)
);
-- ResumenPendienteFecha is a date stored as 'yyyy-MM-dd'.
CREATE TABLE ResumenPendienteHistorico (
   EmpresaId INTEGER NOT NULL REFERENCES Empresa,
   ResumenPendienteFecha TEXT NOT NULL,
   ResumenHisoricoSecuencia INTEGER NOT NULL,
   ResumenHistoricoXML TEXT NOT NULL,
   ResumenHistoricoEstado TEXT,
   ResumenHistoricoSincronizado INTEGER,
   PRIMARY KEY (EmpresaId, ResumenPendienteFecha, ResumenHisoricoSecuencia)
);
