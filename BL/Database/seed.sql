-- RalbeFen: datos iniciales. El usuario Admin tiene la contraseña "Test" (Login envía EncryptMD5("TEST", true)).

INSERT INTO GrupoComercial (ID, Nombre) VALUES (1, 'RalbeFen');
INSERT INTO Empresa (ID, Nombre, NroRegImpositivo, GrupoComercialID) VALUES (1, 'RalbeFen S.A.', '30-71234567-8', 1);
INSERT INTO Sucursal (ID, IDSucursal, Nombre, EmpresaID) VALUES (1, 1, 'Casa Central', 1);
INSERT INTO POS (ID, Numero, Descripcion, SucursalID) VALUES (1, 1, 'Caja 1', 1);

INSERT INTO Usuario (ID, IDUsuario, NombreUsuario, Password, Borrado) VALUES (1, 1, 'Admin', '033BD94B1168D7E4F0D644C3C95E35BF', 0);
INSERT INTO PermisoFuncionUsuario (UsuarioID, CodigoFuncion) VALUES
    (1, 'CONSULTAR_FACTURAS_VENTA'),
    (1, 'MODIFICAR_COBRANZA'),
    (1, 'ANULAR_DOCUMENTO'),
    (1, 'COMPENSAR_MEDIOS_PAGO');

-- [Facturacion: productos, precios, monedas, tipos de documento, medios de pago, impuestos, stock]

-- [Cobranza: planes, promociones, tarjetas]

-- [Vales]

-- [Busqueda de facturas y documentos]

-- [Caja]

-- [Recibos, clientes y compras]

-- [Productos, stock y personal]

-- [Pantallas del framework]

-- [Ventana principal, parametros, menu, gadgets]
