-- RalbeFen: esquema de la base de datos (SQLite). Cada tabla lleva el nombre de su entidad (IPoint.Entities),
-- una columna por propiedad simple y <Propiedad>ID por cada referencia a otra entidad.

CREATE TABLE GrupoComercial (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL
);

CREATE TABLE Empresa (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL,
    NroRegImpositivo TEXT,
    GrupoComercialID INTEGER REFERENCES GrupoComercial(ID)
);

CREATE TABLE Sucursal (
    ID INTEGER PRIMARY KEY,
    IDSucursal INTEGER NOT NULL,
    Nombre TEXT NOT NULL,
    EmpresaID INTEGER NOT NULL REFERENCES Empresa(ID)
);

CREATE TABLE POS (
    ID INTEGER PRIMARY KEY,
    Numero INTEGER NOT NULL,
    Descripcion TEXT NOT NULL,
    SucursalID INTEGER NOT NULL REFERENCES Sucursal(ID)
);

CREATE TABLE Usuario (
    ID INTEGER PRIMARY KEY,
    IDUsuario INTEGER NOT NULL,
    NombreUsuario TEXT NOT NULL UNIQUE COLLATE NOCASE,
    Password TEXT NOT NULL,
    Borrado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PermisoFuncionUsuario (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER NOT NULL REFERENCES Usuario(ID),
    CodigoFuncion TEXT NOT NULL
);
